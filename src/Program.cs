using System;
using System.IO;
using System.Xml.Serialization;
using System.Runtime.InteropServices;

namespace DrvInstall
{
  class Program
  {
    private const UInt32 DRIVER_PACKAGE_REPAIR = 0x00000001;	// Repair driver package.
    private const UInt32 DRIVER_PACKAGE_FORCE = 4;	// Install the driver package even if no devices are present on the system. Default behavior is not to install if no devices are present.
    private static string DrvPath = "TorsaraWinUSB22BD.inf";

    [DllImport("difxapi.dll", EntryPoint = "DriverPackagePreinstall", SetLastError = true)]
    public static extern UInt32 DriverPackagePreinstall(string lpFileName, uint uFlags);

    static void Main(string[] args)
    {
      Console.WriteLine("Installing Torsara drivers...");
      // Repair plus force gives 0x1 | 0x4 = 5.
      UInt32 flag = DRIVER_PACKAGE_REPAIR | DRIVER_PACKAGE_FORCE;
      // Stays UInt32.MaxValue, which no DriverPackagePreinstall status shares, when the inf file is
      // missing or an exception occurs, so status 0 means the driver package was preinstalled.
      UInt32 pri = UInt32.MaxValue;

      StreamWriter LogFile = null;
      try
      {
        string exepth = System.Windows.Forms.Application.ExecutablePath;
        string exeDir = Path.GetDirectoryName(exepth);
        string LogPath = Path.Combine(exeDir, "DrvInst.log");
        LogFile = new StreamWriter(LogPath);
        string cfgpth = Path.Combine(exeDir, "InstallData.xml");
        // A missing settings file gives null, and so does a failed read: InstallData's defaults
        // then apply.
        InstallData data = (InstallData)DeSerializeXml(cfgpth, typeof(InstallData)) ?? new InstallData();
        // If InfFile holds a rooted path, Path.Combine returns it unchanged rather than a path
        // beside the program.
        DrvPath = Path.Combine(exeDir, data.InfFile);
        LogFile.WriteLine("Inf file: " + DrvPath);
        if (File.Exists(DrvPath))
        {
          pri = DriverPackagePreinstall(DrvPath, flag);
        }
        else
          LogFile.WriteLine("Inf file not found");
      }
      catch (Exception e)
      {
        if (LogFile != null)
          LogFile.WriteLine(e.Message);
      }
      // If the log never opened, the status reaches only the console.
      if (LogFile != null)
      {
        LogFile.WriteLine("Status = " + pri.ToString());
        LogFile.Close();
      }
      else
        Console.WriteLine("Log was not opened");
      Console.WriteLine("Install complete, status = " + pri.ToString());
    }

    public static bool SerializeXml(string fn, Object obj)
    {
      Stream XmlStream = null;
      try
      {
        XmlStream = File.Open(fn, FileMode.Create);
        Type objTyp = obj.GetType();
        XmlSerializer xmlSerializer = new XmlSerializer(objTyp);
        xmlSerializer.Serialize(XmlStream, obj);
        XmlStream.Close();
      }
      catch (Exception)
      {
        if (XmlStream != null)
          XmlStream.Close();
        return false;
      }
      return true;
    }

    public static Object DeSerializeXml(string fn, Type tp)
    {
      Object rVal = null;
      Stream XmlStream = null;
      try
      {
        if (!File.Exists(fn))
          return null;
        XmlStream = File.Open(fn, FileMode.Open);
        XmlSerializer xmlSerializer = new XmlSerializer(tp);
        rVal = xmlSerializer.Deserialize(XmlStream);
        XmlStream.Close();
      }
      catch (Exception)
      {
        if (XmlStream != null)
          XmlStream.Close();
        // Returns null on any read or parse failure, so callers must check for null.
        return rVal;
      }
      return rVal;
    }
  }

  public class InstallData
  {
    /// <summary>
    /// Used when the XML has no InfFile element.
    /// </summary>
    public string InfFile = "TorsaraWinUSB22BD.inf";
  }
}
