// Stand-in for the ProxyDllTemplate.tpl that Civil 3D keeps beside its executable:
// the functional part of a subassembly, each call writing one line that names it and the values filled in.
using System;

namespace Autodesk.SubassemblyComposer.CivilRuntime
{
	public class %SubassemblyClassName_Proxy%
	{
		private static void Write(string call)
		{
			Console.WriteLine(call + ": %SubassemblyClassName_Proxy% %XamlFileName_Proxy% %Version_Proxy%");
		}
		public void Draw()
		{
			Write("Draw");
		}
		public void GetLogicalNames()
		{
			Write("GetLogicalNames");
		}
		public void GetInputParameters()
		{
			Write("GetInputParameters");
		}
		public void GetOutputParameters()
		{
			Write("GetOutputParameters");
		}
	}
}
