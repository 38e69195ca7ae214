namespace Framework {
  using System.Collections.Generic;
  using System.Text;

  /// <summary>
  /// A dictionary that maps a string to a telephone number.
  /// </summary>
  public class StringTelDictionary : Dictionary<string, Tel> {
    /// <summary>
    /// Writes each entry as key='value'; with a fixed text for an empty dictionary. A null value
    /// throws.
    /// </summary>
    public override string ToString() {
      StringBuilder sb = new StringBuilder();

      if (this.Count == 0) {
        return "The string dictionary is empty. ";
      }
      else {
        foreach (KeyValuePair<string, Tel> kv in this) {
          sb.Append(kv.Key)
            .Append("='")
            .Append(kv.Value.ToString())
            .Append("'; ");
        }
        return sb.ToString();
      }
    }
  }
}
