using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Each case runs the host stand-in under mono in a process of its own, on fresh folders of its own.
	/// </summary>
	public class PlantingAreaTests : IDisposable
	{
		private static readonly string Built = AppDomain.CurrentDomain.BaseDirectory;
		private readonly string host = NewFolder();
		private readonly string subassemblies = NewFolder();
		private string Template => Path.Combine(host, "ProxyDllTemplate.tpl");
		private string ProxyDll => Path.Combine(subassemblies, "a6bad2a3855c4c9d8dbbf6489c3bff8b_Proxy.dll");
		
		public PlantingAreaTests()
		{
			File.Copy(Path.Combine(Built, "Civil3D.exe"), Path.Combine(host, "Civil3D.exe"));
			File.Copy(Path.Combine(Built, "ProxyDllTemplate.tpl"), Template);
			File.Copy(Path.Combine(Built, "Subassemblies.dll"), Path.Combine(subassemblies, "Subassemblies.dll"));
		}
		
		public void Dispose()
		{
			Directory.Delete(host, true);
			Directory.Delete(subassemblies, true);
		}
		
		private static string NewFolder()
		{
			return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
		}
		
		private string Run(int exitCode = 0)
		{
			ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(host, "Civil3D.exe") + "\" \"" + Path.Combine(subassemblies, "Subassemblies.dll") + "\"");
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			start.RedirectStandardError = true;
			using (Process civil3D = Process.Start(start))
			{
				// Stderr is read asynchronously while stdout is read to the end, so a full stderr
				// pipe cannot block the child while this side waits on stdout.
				Task<string> error = civil3D.StandardError.ReadToEndAsync();
				string output = civil3D.StandardOutput.ReadToEnd() + error.Result;
				civil3D.WaitForExit();
				// The captured output is the failure message, so a wrong exit code shows what the
				// host printed.
				Assert.True(exitCode == civil3D.ExitCode, output);
				return output;
			}
		}
		
		[Fact]
		public void FirstUseBuildsTheProxyAndEachCallReachesIt()
		{
			string output = Run();
			Assert.True(File.Exists(ProxyDll));
			foreach (string call in new string[] {"Draw", "GetLogicalNames", "GetInputParameters", "GetOutputParameters"})
				Assert.Contains(call + ": PlantingArea a6bad2a3855c4c9d8dbbf6489c3bff8b 13.4.1358.0", output);
		}
		
		[Theory]
		[InlineData(-1, true)]
		[InlineData(1, false)]
		public void OnlyAProxyOlderThanTheTemplateIsCompiledAgain(int proxyMinutesAfterTemplate, bool compiledAgain)
		{
			Run();
			// Appending text after the version placeholder marks any proxy compiled from this
			// template, since its calls then print "changed" after the version.
			File.WriteAllText(Template, File.ReadAllText(Template).Replace("%Version_Proxy%", "%Version_Proxy% changed"));
			// With -1 the proxy is a minute older than the template and a rebuild is expected;
			// with 1 it is newer and the old proxy stays.
			File.SetLastWriteTime(ProxyDll, File.GetLastWriteTime(Template).AddMinutes(proxyMinutesAfterTemplate));
			Assert.Equal(compiledAgain, Run().Contains("13.4.1358.0 changed"));
		}
		
		[Fact]
		public void AnExistingProxyIsUsedWhenTheTemplateIsGone()
		{
			Run();
			File.Delete(Template);
			Assert.Contains("Draw: PlantingArea a6bad2a3855c4c9d8dbbf6489c3bff8b 13.4.1358.0", Run());
		}
		
		[Fact]
		public void ATemplateThatDoesNotCompileStopsTheClass()
		{
			// The template can no longer compile, so the host is expected to exit with code 1.
			File.WriteAllText(Template, "not C#");
			Assert.Contains("ApplicationException: Failed to compile assembly from source!", Run(1));
		}
	}
}
