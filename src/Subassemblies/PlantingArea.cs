using System;
using System.IO;
using System.Reflection;

namespace Subassembly
{
	internal class PlantingArea
	{
		private static System.Object _subassemblyProxy;
		private static MethodInfo _DrawMethod;
		private static MethodInfo _GetLogicalNamesMethod;
		private static MethodInfo _GetInputParametersMethod;
		private static MethodInfo _GetOutputParametersMethod;
		
		/// <summary>
		/// Runs once per AppDomain: builds the proxy DLL beside this assembly if needed, then binds
		/// the relay methods to it. An exception escaping here makes every later use of
		/// PlantingArea fail with a type initialization error.
		/// </summary>
		static PlantingArea()
		{
			_subassemblyProxy = null;
			_DrawMethod = null;
			_GetLogicalNamesMethod = null;
			_GetInputParametersMethod = null;
			_GetOutputParametersMethod = null;
			
			string directoryName = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			// The GUID below is the ID of the current subassembly and can be found in the subassembly definition file as well
			string dllFile = Path.Combine(directoryName, "a6bad2a3855c4c9d8dbbf6489c3bff8b_Proxy.dll");
			
			// have a check to see if the Dll inside the same folder exists
			bool bCreateNewDll = false;
			if (!File.Exists(dllFile))
				bCreateNewDll = true;
			else
			{
				// Also check to see if the subassembly definition file has been modified. If yes, the Dll needs to be updated as well
				string proxyDllTemplateFile = Path.Combine(Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath), "ProxyDllTemplate.tpl");
				if (File.Exists(proxyDllTemplateFile))
				{
					DateTime proxyDllCreationTime = File.GetLastWriteTime(dllFile);
					DateTime xamlFileCreationTime = File.GetLastWriteTime(proxyDllTemplateFile);
					// The DLL is rebuilt only when the template's last write time is later than
					// the DLL's; equal times keep the existing DLL.
					if (proxyDllCreationTime < xamlFileCreationTime)
						bCreateNewDll = true;
				}
				else
					bCreateNewDll = false;	//Don't fail and disturb current execution: load the existing Dll
			}
			
			// On this path the template is read without an existence check, so a missing DLL plus
			// a missing template throws from the static constructor.
			if (bCreateNewDll)
			{
				// create the source code to generate the Dll proxy for cross bitness support
				string sourceCodes = File.ReadAllText(Path.Combine(Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath), "ProxyDllTemplate.tpl"));
				sourceCodes = sourceCodes.Replace("%SubassemblyClassName_Proxy%", "PlantingArea");
				sourceCodes = sourceCodes.Replace("%XamlFileName_Proxy%", "a6bad2a3855c4c9d8dbbf6489c3bff8b");
				sourceCodes = sourceCodes.Replace("%Version_Proxy%", "13.4.1358.0");
				
				// build up the referenced assemble names list, hardcoded the .NET Framework 4.0 libraries, 
				//  please don't hesitate to add more if a new .NET library need to be referenced
				string systemDll = "System.Windows.Forms.dll";
				string csharpDll = "Microsoft.CSharp.dll";
				string systemDll2 = "System.dll";
				string[] assembliesRef = {systemDll, csharpDll, systemDll2};
				
				// instantiate the magic compiler, and compile everything to a Dll which has the same architecture (x64/x86-32) as the Civil 3D
				if (File.Exists(dllFile))
				{
					// Delete first so a failed compile leaves no stale DLL to be loaded.
					File.Delete(dllFile);
				}
				CompileCodes(sourceCodes, assembliesRef, dllFile);
			}
			
			InitializeMethods(dllFile);
		}
		
		/// <summary>
		/// Initialize those method invoking holders that will relay the drawing calls to the functional part of subassembly
		/// </summary>
		/// <param name="dllFile">
		/// The name/path information of the Dll that contains the functional part of subassembly
		/// </param>
		private static void InitializeMethods(string dllFile)
		{
			// Any failure here is swallowed and leaves the method holders and proxy null, so the
			// public relay methods fail when called.
			try
			{
				Assembly proxyDll = Assembly.LoadFrom(dllFile);
				Type proxyMethod = proxyDll.GetType("Autodesk.SubassemblyComposer.CivilRuntime.PlantingArea", true);
				_DrawMethod = proxyMethod.GetMethod("Draw");
				_GetLogicalNamesMethod = proxyMethod.GetMethod("GetLogicalNames");
				_GetInputParametersMethod = proxyMethod.GetMethod("GetInputParameters");
				_GetOutputParametersMethod = proxyMethod.GetMethod("GetOutputParameters");
				
				// One proxy instance is shared by all PlantingArea instances.
				_subassemblyProxy = Activator.CreateInstance(proxyMethod);
			}
			catch (System.Exception)
			{
			}
		}
		
		/// <summary>
		/// The magic compile
		/// </summary>
		/// <param name="sourceCodes">
		/// All the source codes need to be compiled.
		/// </param>
		/// <param name="assembliesReferenced">
		/// All the assemblies need to be referenced
		/// </param>
		/// <param name="outputDLLPath">
		/// Define the path/location of the output Dll.
		/// </param>
		private static void CompileCodes(string sourceCodes, string[] assembliesReferenced, string outputDLLPath)
		{
			// The third argument requests debug information; the output goes to outputDLLPath.
			System.CodeDom.Compiler.CompilerParameters cp = new System.CodeDom.Compiler.CompilerParameters(assembliesReferenced, outputDLLPath, true);
			cp.GenerateExecutable = false;
			
			using (Microsoft.CSharp.CSharpCodeProvider provider = new Microsoft.CSharp.CSharpCodeProvider())
			{
				System.CodeDom.Compiler.CompilerResults cr = provider.CompileAssemblyFromSource(cp, sourceCodes);
				if (cr.Errors.HasErrors)
				{
					throw new ApplicationException("Failed to compile assembly from source!" + cr.Errors.ToString());
				}
			}
		}
		
		/// <summary>
		/// The overridden Draw function.
		/// All the functionality will be called in the functional part within the Proxy Dll which will has the same architecture as the Civil 3D.
		/// </summary>
		/// Define/declare the same functions to maximize the interface between holder and functional part
		public void Draw()
		{
			// Called with no arguments, and the return value is discarded; the same holds for the
			// relays below.
			_DrawMethod.Invoke(_subassemblyProxy, null);
		}
		public void GetLogicalNames()
		{
			_GetLogicalNamesMethod.Invoke(_subassemblyProxy, null);
		}
		public void GetOutputParameters()
		{
			_GetOutputParametersMethod.Invoke(_subassemblyProxy, null);
		}
		public void GetInputParameters()
		{
			_GetInputParametersMethod.Invoke(_subassemblyProxy, null);
		}
		
    }
}
