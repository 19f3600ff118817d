using System;
using System.Windows.Forms;

namespace Fiskalizacja.WykrywaczUrzadzen.LogikaBiznesowa
{
	/// <summary>
	/// Start kreatora: LogikaBiznesowa ładuje sterowniki i tworzy kontroler z oknem kreatora,
	/// które tu zostaje pokazane.
	/// </summary>
	static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.Run(new LogikaBiznesowa().KreatorKonfiguracjiController.KreatorKonfiguracji);
		}
	}
}
