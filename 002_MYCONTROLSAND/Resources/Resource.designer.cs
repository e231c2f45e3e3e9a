// Resource ids of MY_CONTROLS_AND, as Xamarin's build writes them from Resources/.
namespace MY_CONTROLS_AND
{
    public partial class Resource
    {
        public partial class Id
        {
            public const int BUSY_TIMEOUT = 2131492864;
            public const int PLC_ENABLED = 2131492865;
            public const int PLC_RESPONSE_TIME = 2131492866;
            public const int PLC_STATUS = 2131492867;
            public const int RUN_REQUEST_Interval = 2131492868;
            public const int bCONNECT = 2131492869;
            public const int bDISCONNECT = 2131492870;
            public const int bPING = 2131492871;
            public const int tIP = 2131492872;
        }

        public partial class Layout
        {
            public const int PLC_LAYOUT1 = 2131558400;
        }
    }
}
