/*
 * Entry point: turns off compatible text rendering and hands control to Scene.Init, showing any
 * FileLoadException in an error box before exiting.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace CodenameZ
{
	static class Program
	{
		[STAThread]
		static void Main()
		{
			try {
			Application.SetCompatibleTextRenderingDefault(false);
			Scene.Init();
			}
			catch (FileLoadException ex) {
				MessageBox.Show(ex.ToString(), "System.IO.FileLoadException", MessageBoxButtons.OK, MessageBoxIcon.Error);
				Application.Exit();
			}
			
		}
	}
}
