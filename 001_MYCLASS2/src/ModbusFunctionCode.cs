namespace MY_CLASS2
{
    /// <summary>
    /// Modbus function numbers; replies are matched against them.
    /// </summary>
    public enum ModbusFunctionCode : byte
    {
        ReadCoils = 1,
        ReadDiscreteInputs = 2,
        ReadHoldingRegister = 3,
        ReadInputRegister = 4,
        WriteSingleCoil = 5,
        WriteSingleRegister = 6,
        WriteMultipleCoil = 15,
        WriteMultipleRegister = 16,
    }
}
