/*
 * Declares EC500 control: setting, reading and cancelling by an href string, reporting status,
 * handling EC500 events and marking a connection as an EC500 call.
 */
namespace Framework {
  public interface IEC500Manager : IManageable{
    void HandleEC500Event(EC500EventArgs args);
    void CancelEC500(string ec500sHref);
    string SetEC500(string ec500sHref);
    string SparkEC500Status();
    StringStringDictionary GetEC500(string ec500sHref);
    void ThisIsAnEC500Call(string connectionId);
    bool EC500FeatureIsEnabled();

    bool EC500Enabled { set; get; }

  }
}
