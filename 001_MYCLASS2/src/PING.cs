namespace MY_CLASS2
{
    /// <summary>
    /// Held by PLC_PARENT_CODE as PING; nothing is called on it.
    /// </summary>
    public class PING_AT_NEW_TASK_CLASS
    {
    }
}
