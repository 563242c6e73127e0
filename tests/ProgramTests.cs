/*
 * Tests the installer end to end by copying the built executable and its library into a fresh
 * temporary directory, writing input files there, running it under mono and checking both the
 * console text and DrvInst.log. It also calls the XML settings helpers directly, checking a round
 * trip and their null or false results on bad paths or content.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace DrvInstall
{
  public class ProgramTests
  {
    static string NewDir()
    {
      // A random name gives each run its own directory, so the copies in Run never meet an
      // existing file.
      string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
      Directory.CreateDirectory(dir);
      return dir;
    }

    // Runs the built program as a user does, in dir with the given files; gives console and log.
    static string[] Run(string dir, params string[] files)
    {
      string bin = System.AppDomain.CurrentDomain.BaseDirectory;
      foreach (string f in new[] { "DrvInstall.exe", "libdifxapi.so" })
        File.Copy(Path.Combine(bin, f), Path.Combine(dir, f));
      // Files come as name and content pairs, so ("a.inf", "[Strings]\n") writes a.inf with that
      // text.
      for (int i = 0; i < files.Length; i += 2)
        File.WriteAllText(Path.Combine(dir, files[i]), files[i + 1]);
      var p = Process.Start(new ProcessStartInfo("mono", "DrvInstall.exe")
        { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true });
      // Output is read to the end before waiting, so a full pipe cannot stall the child process.
      string console = p.StandardOutput.ReadToEnd();
      p.WaitForExit();
      return new[] { console, File.ReadAllText(Path.Combine(dir, "DrvInst.log")) };
    }

    static string Xml(string inf) => "<InstallData><InfFile>" + inf + "</InfFile></InstallData>";

    [Fact]
    public void InstallsDefaultInf()
    {
      // inf is an absolute path, and Path.Combine returns it unchanged in Run, so the file is
      // written at the default name with no InstallData.xml present.
      string dir = NewDir(), inf = Path.Combine(dir, new InstallData().InfFile);
      var r = Run(dir, inf, "[Version]\n");
      Assert.Contains("Install complete, status = 0", r[0]);
      Assert.Contains("Inf file: " + inf, r[1]);
      Assert.Contains("Status = 0", r[1]);
    }

    [Fact]
    public void ReportsFailures()
    {
      var r = Run(NewDir(), "InstallData.xml", Xml("a.inf"), "a.inf", "[Strings]\n");
      Assert.Contains("status = 3758096641", r[0]);
      Assert.Contains("Status = 3758096641", r[1]);
      r = Run(NewDir(), "InstallData.xml", Xml("missing.inf"));
      Assert.Contains("Inf file not found", r[1]);
      Assert.DoesNotContain("Status = 0", r[1]);
    }

    [Fact]
    public void SettingsXml()
    {
      string dir = NewDir(), fn = Path.Combine(dir, "s.xml");
      Assert.True(Program.SerializeXml(fn, new InstallData { InfFile = "x.inf" }));
      Assert.Equal("x.inf", ((InstallData)Program.DeSerializeXml(fn, typeof(InstallData))).InfFile);
      // A missing file and non-XML content both give null.
      Assert.Null(Program.DeSerializeXml(fn + "2", typeof(InstallData)));
      File.WriteAllText(fn, "not xml");
      Assert.Null(Program.DeSerializeXml(fn, typeof(InstallData)));
      Assert.False(Program.SerializeXml(Path.Combine(dir, "no", "s.xml"), new InstallData()));
    }
  }
}
