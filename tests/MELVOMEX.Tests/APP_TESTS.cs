using System;
using System.Linq;
using System.Threading;
using Android.App;
using MY_CLASS2;
using Xunit;

namespace MELVOMEX.Tests
{
    /// <summary>
    /// One started app, driven through the phone launcher's commands against the controller
    /// stand-in.
    /// </summary>
    [Collection("DEVICE")]
    public class APP_TESTS
    {
        /// <summary>
        /// Static so it outlives the separate instance xUnit creates for each test; it is null only
        /// until the first constructor runs.
        /// </summary>
        static Activity APP;
        /// <summary>
        /// The `show` output taken right after start, before any test has clicked anything.
        /// </summary>
        static string FIRST_SCREEN;
        readonly DEVICE DEVICE;

        public APP_TESTS(DEVICE device)
        {
            DEVICE = device;
            // Later test instances skip the start and share the app already running.
            if (APP != null) { return; }
            APP = PHONE.PHONE.START();
            FIRST_SCREEN = RUN("show");
        }

        /// <summary>
        /// Returns the app's text reply to the command; a click that succeeds replies with an empty
        /// string, as the navigation test checks.
        /// </summary>
        static string RUN(string COMMAND) { return PHONE.PHONE.COMMAND(APP, COMMAND); }

        // The line `show` prints for the view, or null.
        static string LINE(string ID) { return RUN("show").Split('\n').FirstOrDefault(L => L.StartsWith(ID + " ")); }

        static void SEES(string ID, string TEXT)
        {
            // Polls through DEVICE.WAIT for up to its default 20 seconds, so a view that updates
            // later still passes; the failure text reads the line once more to show what was
            // there.
            Assert.True(DEVICE.WAIT(() => LINE(ID)?.Contains(TEXT) == true), ID + " shows " + LINE(ID) + ", not " + TEXT);
        }

        static void PLC_PAGE()
        {
            // Opens the PLC page and waits for CONNECTED, the state the other checks start from.
            RUN("click BUTTON_PLC");
            SEES("PLC_STATUS", "\"CONNECTED\"");
        }

        [Fact]
        public void START_SHOWS_THE_PLC_PAGE_AND_CONNECTS()
        {
            // BUTTON_PLC already carries the marked-tab colors Black Orange, so the app opens on
            // the PLC page.
            Assert.Contains("BUTTON_PLC Button \"PLC\" Black Orange", FIRST_SCREEN);
            Assert.Contains("PLC_MODBUS1 PLC_LAYOUT1", FIRST_SCREEN);
            PLC_PAGE();
            SEES("tIP", "\"127.0.0.1\"");
            // The response time must no longer read all zeros once connected.
            Assert.DoesNotContain("\"00:00:00\"", LINE("PLC_RESPONSE_TIME"));
        }

        [Fact]
        public void HOME_PAGE_SHOWS_THE_UNIT()
        {
            PLC_PAGE();
            RUN("click BUTTON_HOME");
            SEES("TEXT_RUN_MODE", "\"Normal run\"");
            SEES("TEXT_AIR_TEMP", "\"21\"");
            SEES("TEXT_OUT_TEMP", "\"7\"");
            SEES("TEXT_Y1", "\"40\"");
            SEES("TEXT_Y3", "\"60\"");
            SEES("TEXT_FAN_STATUS", "\"Full Speed\"");
            SEES("TEXT_FILTER", "\"Normal\"");
        }

        [Fact]
        public void PLC_PAGE_INDICATORS_FOLLOW_THE_INPUTS()
        {
            PLC_PAGE();
            // Only the first input and output show as on (Black Yellow); the other six show White
            // Black.
            SEES("TEXT_DI1", "Black Yellow");
            SEES("TEXT_DO1", "Black Yellow");
            foreach (string ID in new[] { "TEXT_DI2", "TEXT_DI3", "TEXT_DI4", "TEXT_DO2", "TEXT_DO3", "TEXT_DO4" }) { SEES(ID, "White Black"); }
        }

        [Fact]
        public void PANEL_FIELDS_CHECK_BOX_AND_BUTTONS_DRIVE_THE_MODULE()
        {
            PLC_PAGE();
            RUN("type tIP 127.0.0.2");
            // Non-numeric text in RUN_REQUEST_Interval leaves the field showing 20, while the
            // address and the timeout take the typed values.
            RUN("type RUN_REQUEST_Interval abc");
            RUN("type BUSY_TIMEOUT 1500");
            SEES("RUN_REQUEST_Interval", "\"20\"");
            SEES("tIP", "\"127.0.0.2\"");
            SEES("BUSY_TIMEOUT", "\"1500\"");
            // Puts the address and the interval back, because later tests share this app.
            RUN("type tIP 127.0.0.1");
            RUN("type RUN_REQUEST_Interval 500");

            // The check box toggles: the first check disables the module, and the second
            // re-enables it but leaves it DISCONNECTED until bCONNECT is clicked.
            RUN("check PLC_ENABLED");
            SEES("PLC_STATUS", "\"DISABLED\"");
            Assert.EndsWith(" unchecked", LINE("PLC_ENABLED"));
            RUN("check PLC_ENABLED");
            SEES("PLC_STATUS", "\"DISCONNECTED\"");
            RUN("click bCONNECT");
            SEES("PLC_STATUS", "\"CONNECTED\"");

            // The ping result and the disconnect notice both land in txtMSG, which is read on the
            // messages page.
            RUN("click bPING");
            RUN("click BUTTON_MSG");
            SEES("txtMSG", "PING OK: 127.0.0.1");
            Assert.Contains("DisConnecting", LINE("txtMSG"));
        }

        [Fact]
        public void PORT_FIELD_AND_TEST_BUTTON_PROBE_THE_PORT()
        {
            PLC_PAGE();
            // Port 1 is expected to be refused; DEVICE.PORT is expected to be open.
            RUN("type tPORT 1");
            RUN("click bTEST");
            RUN("type tPORT " + DEVICE.PORT);
            RUN("click bTEST");
            RUN("click BUTTON_MSG");
            string MESSAGES = LINE("txtMSG");
            // Messages are newest first, so the later open message must sit at index 0 or after
            // and before the refused one; a missing refusal gives -1, which fails the range.
            int OPEN = MESSAGES.IndexOf("PORT IS OPEN: 127.0.0.1:" + DEVICE.PORT);
            Assert.InRange(OPEN, 0, MESSAGES.IndexOf("Connection refused"));
        }

        [Fact]
        public void AN_ENDED_APP_REFRESHES_ITS_SCREEN_NO_MORE()
        {
            Activity ENDED = PHONE.PHONE.START();
            string STATUS = "PLC_STATUS TextView \"CONNECTED\"";
            // A second app, separate from the shared one, started only so it can be quit.
            Assert.True(DEVICE.WAIT(() => PHONE.PHONE.COMMAND(ENDED, "show").Contains(STATUS)));
            PHONE.PHONE.QUIT(ENDED);
            // Unchecking would turn the status DISABLED; after QUIT the screen must still show
            // CONNECTED a second later.
            PHONE.PHONE.COMMAND(ENDED, "check PLC_ENABLED");
            Thread.Sleep(1000);
            Assert.Contains(STATUS, PHONE.PHONE.COMMAND(ENDED, "show"));
        }

        [Fact]
        public void MESSAGES_PAGE_SHOWS_MESSAGES_AND_ERRORS()
        {
            RUN("click BUTTON_PLC");
            RUN("click BUTTON_MSG");
            // Logs directly, with no app command, then waits for both text views to show the
            // entries.
            MSG.MSg("HELLO FROM A TEST");
            ERROR.ERR("AN ERROR FROM A TEST");
            SEES("txtMSG", "HELLO FROM A TEST");
            SEES("txtERROR", "AN ERROR FROM A TEST");
        }

        [Fact]
        public void NAVIGATION_GOES_WHERE_EACH_BUTTON_SAYS_AND_MARKS_THE_TAB()
        {
            RUN("click BUTTON_PLC");
            (string CLICK, string PAGE, string TAB)[] STEPS =
            {
                ("BUTTON_HOME", "TEXT_RUN_MODE", null), ("BUTTON_PLC", "PLC_MODBUS1", "BUTTON_PLC"),
                ("BUTTON_MSG", "txtMSG", "BUTTON_MSG"), ("BUTTON_HOME", "TEXT_RUN_MODE", null),
                ("BUTTON_PLC", "PLC_MODBUS1", "BUTTON_PLC"), ("BUTTON_MSG", "txtMSG", "BUTTON_MSG"),
                ("BUTTON_PLC", "PLC_MODBUS1", "BUTTON_PLC"),
            };
            // Each step gives the button to click, a view that must exist on the page it opens,
            // and the button that must show as the marked tab; the home page marks none.
            foreach ((string CLICK, string PAGE, string TAB) in STEPS)
            {
                Assert.Equal("", RUN("click " + CLICK));
                Assert.NotNull(LINE(PAGE));
                if (TAB != null) { Assert.Contains(" Black Orange", LINE(TAB)); }
                // Every other navigation button that is on screen must end in "- -", the unmarked
                // state; buttons absent from `show` are skipped.
                Assert.All(new[] { "BUTTON_HOME", "BUTTON_PLC", "BUTTON_MSG" }.Where(B => B != TAB).Select(LINE).Where(L => L != null), L => Assert.EndsWith("- -", L));
            }
            // An unknown id gets an error reply instead of the empty string.
            Assert.Equal("unknown id: NOPE\n", RUN("click NOPE"));
        }
    }
}
