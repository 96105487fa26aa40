/*
 * Reads values out of XML configuration documents. GetKeyAppSettings returns the file attribute of
 * the appSettings element, or an empty string for a null document. FindKeyNode returns the value
 * attribute of the add element whose key matches, or an empty string when no such element exists.
 */
using System.Windows.Forms;
using System.Xml;

namespace BelriVel.BackupRestoreDatabase
{
  public static class ConfigUtility
  {
    private const string ConfigurationXPath = @"/configuration";
    private const string AppSettingsXPath = @"/configuration/appSettings";
    public const string AddElementXQuery = @"/appSettings/add[@key='{0}']";
    public const string AppSettingsAddElementXQuery = @"/configuration/appSettings/add[@key='{0}']";
    public const string eSigipStarterFile = @"BelriVel.eSigip.Starter.exe.config";
    public const string eSigipFile = @"BelriVel.Configuration.config";
    public const string eFiscaliFile = @"eFiscali_3.exe.config";
    public static string GetKeyAppSettings(XmlDocument document)
    {
      string retValue = string.Empty;
      if (document != null)
      {
        XmlNode node = document.SelectSingleNode(AppSettingsXPath);
        retValue = node.Attributes["file"].Value;
      }
      return retValue;
    }
    public static string FindKeyNode(XmlDocument document, string keyName)
    {
      string retValue = string.Empty;
      string query = string.Format(AppSettingsAddElementXQuery, keyName);
      XmlNode node = document.SelectSingleNode(query);
      if (node == null)
      {
        query = string.Format(AddElementXQuery, keyName);
        node = document.SelectSingleNode(query);
      }
      if (node != null)
      {
        retValue = node.Attributes["value"].Value;
      }
      return retValue;
    }
  }
}
