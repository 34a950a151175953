/*
 * Works out a license state once per process and keeps it in shared static fields. Only the first
 * call to State does any work. It stores the serial, splits the runtime key at dots and, outside
 * the designer, calls StartCheck. StartCheck sends an asynchronous SOAP request and returns at
 * once, so State returns whatever state holds at that moment. The completion handler later
 * overwrites _state from the reply, and a failed check can still become licensed through the
 * offline part of the key.
 */
using System;
using System.Windows.Controls;
using System.ComponentModel.Design;
using System.Windows;
using MelriLia.GTP;
using System.ServiceModel;
using System.ComponentModel;
using System.IO.IsolatedStorage;

namespace MelriLia.GTP
{
    // Methods that manage the license key and contact the server to process.
    internal class LicenseCheckCall
    {
        /// <summary>
        /// Stays notyetdetermined until design time is detected or the reply arrives, so early
        /// callers of State see this value.
        /// </summary>
        private static LicenseState _state = LicenseState.notyetdetermined;
        private static bool _licenseIsChecked = false;
        private static string _message = "";
        private static string _serial = "";
        private static string _rtkey = "";
        private static string _rtkeyoffline = "";
        private static string _rtkeyofflinehttps = "";

        private static bool _designTime = false;
        internal static void StartCheck()
        {
            _licenseIsChecked = true;

            // When the second key part equals "OFFLINEKEY" and the third equals "HTTPS", no
            // request is sent and _state keeps its current value.
            if (_rtkeyoffline == "OFFLINEKEY" && _rtkeyofflinehttps == "HTTPS")
                return;

            BasicHttpBinding bind = new BasicHttpBinding(); // Create a basic HTTP binding
            EndpointAddress remoteAddress = new EndpointAddress("http://www.license-server.example/GTPNETSLLicenseCheck/LicenseCheck.asmx");
            LicenseCheck.LicenseCheckSoapClient s = new LicenseCheck.LicenseCheckSoapClient(bind, remoteAddress);

            // The handler runs when the reply completes, not inside this call, so _state changes
            // some time after StartCheck returns.
            s.IsValidCompleted += new EventHandler<LicenseCheck.IsValidCompletedEventArgs>(asmx_IsValidCompleted);

            String s1 = typeof(LicenseCheckCall).Assembly.ToString();

            System.String s2 = "";

            s2 = "WPFApp";

            // The third argument joins the assembly's full name, the fixed app tag and the
            // application name with "###" separators.
            s.IsValidAsync(_serial, _rtkey, s1 + "###" + s2 + "###" + DateScaler.GetAppName());
        }

        private static void asmx_IsValidCompleted(object sender, LicenseCheck.IsValidCompletedEventArgs e)
        {
            if (!e.Cancelled && e.Error == null)
            {
                // For example, a reply of "3#Key expired" gives the state expired and the message
                // "Key expired". A first field outside 1 to 5 leaves _state unchanged but still
                // clears _message.
                string[] sa = e.message.Split(new char[] { '#' });

                if (sa.Length > 0)
                {
                    if (sa[0] == "1") _state = LicenseState.licensed;
                    else if (sa[0] == "2") _state = LicenseState.error;
                    else if (sa[0] == "3") _state = LicenseState.expired;
                    else if (sa[0] == "4") _state = LicenseState.evaluation;
                    else if (sa[0] == "5") _state = LicenseState.requestRTKey;

                    _message = "";

                    if (sa.Length > 1)
                        _message = sa[1];
                }
                else _state = LicenseState.evaluation;
            }
            else
            {
                _state = LicenseState.error;
            }

            // An error from code 2 or from a failed call becomes licensed only if a non-empty
            // serial was given and the offline part equals "OFFLINEKEY".
            if (_state == LicenseState.error)
            {
                if (_rtkeyoffline != "")
                {
                    if (_serial != "")
                    {
                        if (_rtkeyoffline == "OFFLINEKEY") _state = LicenseState.licensed;
                    }
                }
            }
        }

        internal static LicenseState State(string serial, string rtkey)
        {
            if (_licenseIsChecked == false)
            {
                _serial = serial;
                _rtkey = rtkey;

                // For example, "abc.X.Y" sets _rtkey to "abc", the offline part to "X" and the
                // third part to "Y". A key with no dot stays whole, and a null rtkey throws here.
                string[] s = rtkey.Split(new char[] { '.' });
                if (s.Length > 1)
                {
                    _rtkey = s[0];
                    _rtkeyoffline = s[1];
                }
                if (s.Length > 2) _rtkeyofflinehttps = s[2];

                _licenseIsChecked = true;

                // Checks design mode on a fresh DependencyObject so that the designer never opens
                // a network call.
                bool isDesignTime = DesignerProperties.GetIsInDesignMode(new DependencyObject());

                if (isDesignTime)
                {
                    _designTime = true;
                    _state = LicenseState.designtime;
                }
                else
                {
                    _designTime = false;
                    StartCheck();
                }
            }

            return _state;
        }
    }
}
