/*
 * Links the controls of a PLC_LAYOUT1 to a MODBUS_MODULE_CODE. When the base class reports a found
 * layout, REFRESH_LAYOUT2 subscribes to the edit fields, the checkbox and the buttons;
 * REFRESH_VALUE2 copies the module's values and state into the controls. Values confirmed with
 * Enter in an edit field are written back into the module on the UI thread, and the buttons
 * connect, disconnect or ping.
 */
using MY_CLASS2;
using MY_PLC_NET2;
using System;
using System.Threading.Tasks;
using System.Timers;
using Android.Widget;

namespace MY_CONTROLS_AND
{
    public class PLC_MODBUS1 : PLC_CODE
    {
        /// <summary>
        /// Created when the object is built; Init is not called here, so its defaults are set only
        /// when BCONNECT_Click has to create a new module.
        /// </summary>
        public MODBUS_MODULE_CODE MODULE = new MODBUS_MODULE_CODE();
        public PLC_MODBUS1(Android.App.Activity _activity, int _ID) : base(_activity, _ID)
        {
            EVENT_REFRESH_LAYOUT += REFRESH_LAYOUT2;
            EVENT_REFRESH_VALUE += REFRESH_VALUE2;
        }

        private void REFRESH_LAYOUT2(object sender, EventArgs e)
        {
            try
            {
                if (activity == null) { return; }
                if (MODULE == null) { return; }
                if (LAYOUT == null) { return; }

                // Each handler is removed before it is added, so calling REFRESH_LAYOUT again
                // leaves exactly one subscription per control.
                if (LAYOUT.tIP != null) { LAYOUT.tIP.EVENT_TEXT_CHANGED -= TIP_AfterTextChanged; LAYOUT.tIP.EVENT_TEXT_CHANGED += TIP_AfterTextChanged; }
                if (LAYOUT.RUN_REQUEST_Interval != null) { LAYOUT.RUN_REQUEST_Interval.EVENT_TEXT_CHANGED -= RUN_REQUEST_Interval_AfterTextChanged; LAYOUT.RUN_REQUEST_Interval.EVENT_TEXT_CHANGED += RUN_REQUEST_Interval_AfterTextChanged; }
                if (LAYOUT.BUSY_TIMEOUT != null) { LAYOUT.BUSY_TIMEOUT.EVENT_TEXT_CHANGED -= BUSY_TIMEOUT_AfterTextChanged; LAYOUT.BUSY_TIMEOUT.EVENT_TEXT_CHANGED += BUSY_TIMEOUT_AfterTextChanged; }


                if (LAYOUT.checkENABLED != null) { LAYOUT.checkENABLED.CheckedChange -= CheckENABLED_CheckedChange; LAYOUT.checkENABLED.CheckedChange += CheckENABLED_CheckedChange; }

                // BCONNECT
                if (LAYOUT.bCONNECT != null) { LAYOUT.bCONNECT.Click -= BCONNECT_Click; LAYOUT.bCONNECT.Click += BCONNECT_Click; }

                // BDISCONNECT
                if (LAYOUT.bDISCONNECT != null) { LAYOUT.bDISCONNECT.Click -= BDISCONNECT_Click; LAYOUT.bDISCONNECT.Click += BDISCONNECT_Click; }

                // BPING
                if (LAYOUT.bPING != null) { LAYOUT.bPING.Click -= BPING_Click; LAYOUT.bPING.Click += BPING_Click; }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Writes through EDITTEXT.SET, which skips focused fields, so a value being typed is kept
        /// until the user confirms it.
        /// </summary>
        private void REFRESH_VALUE2(object sender, EventArgs e)
        {
            if (activity == null) { return; }
            if (MODULE == null) { return; }
            if (LAYOUT == null) { return; }
            LAYOUT.tIP.SET(activity, MODULE.IP_Address);
            LAYOUT.RUN_REQUEST_Interval.SET(activity, MODULE.RUN_REQUEST_Interval);
            LAYOUT.BUSY_TIMEOUT.SET(activity, MODULE.BUSY_TIMEOUT);
            VIEW.SET_TEXT(activity, LAYOUT.STATUS, MODULE.STATUS.ToString());
            VIEW.SET_TEXT(activity, LAYOUT.RESPONSE_TIME, MODULE.RESPONSE_TIME.ToString());

            if (LAYOUT.checkENABLED != null)
            {
                LAYOUT.checkENABLED.SET(activity, MODULE.ENABLE);
            }
        }

        #region "EVENT"

        /// <summary>
        /// Runs only after Enter in the field; the text is converted with CONVERT.TO_Int32 and
        /// stored in the module.
        /// </summary>
        private void BUSY_TIMEOUT_AfterTextChanged(object sender, EventArgs e)
        {
            try
            {
                if (LAYOUT.BUSY_TIMEOUT != null)
                {
                    activity?.RunOnUiThread(() =>
                    {
                        MODULE.BUSY_TIMEOUT = CONVERT.TO_Int32(LAYOUT.BUSY_TIMEOUT.Text);
                    });
                }
            }
            catch (Exception bm) { ERROR.ERR(bm); }
        }

        private void RUN_REQUEST_Interval_AfterTextChanged(object sender, EventArgs e)
        {
            try
            {
                if (LAYOUT.RUN_REQUEST_Interval != null)
                {
                    activity?.RunOnUiThread(() =>
                    {
                        MODULE.RUN_REQUEST_Interval = CONVERT.TO_Int32(LAYOUT.RUN_REQUEST_Interval.Text);
                    });
                }
            }
            catch (Exception bm) { ERROR.ERR(bm); }
        }

        private void TIP_AfterTextChanged(object sender, EventArgs e)
        {
            try
            {
                if (LAYOUT.tIP != null)
                {
                    // A null text is not copied, so the module keeps its last address.
                    if (LAYOUT.tIP.Text != null)
                    {
                        activity?.RunOnUiThread(() =>
                        {
                            MODULE.IP_Address = LAYOUT.tIP.Text;
                        });
                    }
                }
            }
            catch (Exception bm) { ERROR.ERR(bm); }
        }

        private void BPING_Click(object sender, EventArgs e)
        {
            try
            {
                if (MODULE != null)
                {
                    // The ping runs on the thread pool and the returned task is discarded, so the
                    // click returns without waiting.
                    _ = Task.Run(() => { return MODULE.PingPlc(); });
                }
            }
            catch (Exception ex) { ERROR.ERR(ex); }
        }

        private void BDISCONNECT_Click(object sender, EventArgs e)
        {
            try
            {
                MODULE.DISCONNECT();
            }
            catch (Exception ex) { ERROR.ERR(ex); }
        }

        private void BCONNECT_Click(object sender, EventArgs e)
        {
            try
            {
                // Only a module that has been set to null is replaced, and the new one gets the
                // defaults from Init before connecting.
                if (MODULE == null)
                {
                    MODULE = new MODBUS_MODULE_CODE();
                    Init();
                }
                if (MODULE != null)
                {
                    MODULE.TRY_TO_CONNECT();
                }
            }
            catch (Exception ex) { ERROR.ERR(ex); }
        }
        #endregion

        private void CheckENABLED_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            try
            {
                if (LAYOUT.checkENABLED == null) { return; }

                // The nullable Checked value is cast to bool.
                MODULE.ENABLE = (bool)LAYOUT.checkENABLED.Checked;

            }
            catch (Exception ex) { ERROR.ERR(ex); }
        }

        #region "FUNCTION"
        /// <summary>
        /// Sets the default connection values; 502 is the standard Modbus TCP port, and an error is
        /// passed to ERROR.ERR with the message prefixed.
        /// </summary>
        public void Init()
        {
            try
            {
                MODULE.IP_Address = "10.0.2.2";
                MODULE.PORT = 502;

                MODULE.RUN_REQUEST_Interval = 500;
                MODULE.TRY_TO_CONNECT_Interval = 2000;
                MODULE.BUSY_TIMEOUT = 2000;
            }
            catch (Exception e)
            {
                ERROR.ERR("NEW_MASTER()" + e.Message);
            }
        }
        #endregion
    }
}
