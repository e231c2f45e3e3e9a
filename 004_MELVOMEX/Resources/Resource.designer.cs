// Resource ids of MELVOMEX, as Xamarin's build writes them from Resources/.
namespace MELVOMEX
{
    public partial class Resource
    {
        public partial class Id
        {
            public const int BUTTON_HOME = 2131230847;
            public const int BUTTON_MSG = 2131230848;
            public const int BUTTON_PLC = 2131230850;
            public const int PLC_MODBUS1 = 2131230851;
            public const int TEXT_AIR_TEMP = 2131230852;
            public const int TEXT_DI1 = 2131230853;
            public const int TEXT_DI2 = 2131230854;
            public const int TEXT_DI3 = 2131230855;
            public const int TEXT_DI4 = 2131230856;
            public const int TEXT_DO1 = 2131230857;
            public const int TEXT_DO2 = 2131230858;
            public const int TEXT_DO3 = 2131230859;
            public const int TEXT_DO4 = 2131230860;
            public const int TEXT_FAN_STATUS = 2131230861;
            public const int TEXT_FILTER = 2131230862;
            public const int TEXT_OUT_TEMP = 2131230863;
            public const int TEXT_RUN_MODE = 2131230864;
            public const int TEXT_Y1 = 2131230865;
            public const int TEXT_Y3 = 2131230866;
            public const int bTEST = 2131230867;
            public const int tPORT = 2131230868;
            public const int txtERROR = 2131230869;
            public const int txtMSG = 2131230870;
        }

        public partial class Layout
        {
            public const int FORM_HOME = 2131427328;
            public const int FORM_MSG = 2131427329;
            public const int FORM_PLC = 2131427330;
            public const int ROW_PAGES = 2131427331;
        }
    }
}
