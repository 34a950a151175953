/*
 * Determines one static, process-wide license state for the component. State takes a serial and a
 * runtime key. On its first call it splits the key and checks whether the HTML bridge is
 * available; without it the state is design time, otherwise an asynchronous web-service check
 * starts. Callers get whatever state is current, which stays notyetdetermined until the reply
 * reaches asmx_IsValidCompleted and that handler rewrites the static fields. Later calls ignore
 * their arguments and return the cached state.
 */
using System;
using System.Windows;
using System.Windows.Browser;

namespace MelriLia.GTP
{
  internal class LicenseCheckCall
  {
    /// <summary>
    /// Shared by all callers. Only the design-time branch of State and the completion handler
    /// change it.
    /// </summary>
    private static LicenseState _state = LicenseState.notyetdetermined;
    private static string _message = "";
    private static string _serial = "";
    private static string _rtkey = "";
    private static bool _licenseIsChecked = false;
    private static string _rtkeyoffline = "";
    private static string _rtkeyofflinehttps = "";

    private static bool _designTime = false;

    /// <summary>
    /// Returns without any network call when the offline part is "OFFLINEKEY" and the third part is
    /// "HTTPS", so the state stays as it was.
    /// </summary>
    internal static void StartCheck()
    {
      _licenseIsChecked = true;
      if (_rtkeyoffline == "OFFLINEKEY" && _rtkeyofflinehttps == "HTTPS") return;
      // Set up the proxy information and make an asynchronous call to the web service
      System.ServiceModel.BasicHttpBinding b = new System.ServiceModel.BasicHttpBinding();
      System.ServiceModel.EndpointAddress ei = new System.ServiceModel.EndpointAddress("http://www.licensing.example/GTPNETSLLicenseCheck/LicenseCheck.asmx");
      MelriLia.GTP.LicenseCheck.LicenseCheckSoapClient asmx = new LicenseCheck.LicenseCheckSoapClient(b, ei);

      asmx.IsValidCompleted += new EventHandler<LicenseCheck.IsValidCompletedEventArgs>(asmx_IsValidCompleted);
      // The third argument joins the assembly name, the application's source URI and
      // DateScaler.GetAppName() with "###".
      string s = typeof(LicenseCheckCall).Assembly.ToString();
      string u = "";
      u = Application.Current.Host.Source.AbsoluteUri;

      // Returns at once; the result arrives later on asmx_IsValidCompleted.
      asmx.IsValidAsync(_serial, _rtkey, s + "###" + u + "###" + DateScaler.GetAppName());
    }

    private static void asmx_IsValidCompleted(object sender, LicenseCheck.IsValidCompletedEventArgs e)
    {
      // Check for Cancelled and errors
      if (!e.Cancelled && e.Error == null)
      {
        // The reply is split on '#': the first part is a status code and the second, if present, a
        // message. For example, "3#text" sets expired and the message "text". A first part outside
        // "1" to "5" leaves the state unchanged but still clears the message.
        string[] r = e.message.Split(new char[] { '#' });
        if (r.Length > 0)
        {
          if (r[0] == "1")
            _state = LicenseState.licensed;
          else if (r[0] == "2")
            _state = LicenseState.error;
          else if (r[0] == "3")
            _state = LicenseState.expired;
          else if (r[0] == "4")
            _state = LicenseState.evaluation;
          else if (r[0] == "5")
            _state = LicenseState.requestRTKey;

          _message = "";
          if (r.Length > 1)
            _message = r[1];
        }
        else
          _state = LicenseState.evaluation;
      }
      else
      {
        // A cancelled or failed call counts as an error.
        _state = LicenseState.error;
      }
      // An error result becomes licensed when a serial was given and the key's offline part is
      // "OFFLINEKEY".
      if (_state == LicenseState.error && _rtkeyoffline != "")
      {
        if (_serial != "")
        {
          if (_rtkeyoffline == "OFFLINEKEY")
            _state = LicenseState.licensed;
        }
      }
    }

    internal static LicenseState State(string serial, string rtkey)
    {
      if (!_licenseIsChecked)
      {
        _serial = serial;
        _rtkey = rtkey;
        // rtkey must not be null, since Split is called on it. A key "A.B.C" becomes rtkey "A",
        // offline part "B" and https part "C". A key without '.' is kept whole.
        string[] rw = rtkey.Split(new char[] { '.' });
        if (rw.Length > 1)
        {
          _rtkey = rw[0];
          _rtkeyoffline = rw[1];
          if (rw.Length > 2) _rtkeyofflinehttps = rw[2];
        }
        _licenseIsChecked = true;
        // When HtmlPage.IsEnabled is false the call is treated as design time and no service call
        // is made.
        _designTime = !HtmlPage.IsEnabled;

        if (_designTime)
        {
          _state = LicenseState.designtime;
        }
        else
        {
          StartCheck();
        }
      }
      return _state;
    }
  }
}
