/*
 * Wraps the Windows PlaySound call: Play starts a sound file asynchronously and returns at once,
 * and StopPlay passes a null name with the purge flag to stop it.
 */
using System.Windows.Forms;
using System.Runtime.InteropServices;
namespace Wavelet_Tracker {
public class WSounds
{
	[DllImport("WinMM.dll")] 
	public static extern bool  PlaySound(string fname, int Mod, int flag); 
	public static int SND_ASYNC = 0x0001; // play asynchronously 
	public static int SND_PURGE = 0x0040;

	public static void Play(string fname) 
	{ 
		PlaySound(fname, 0, SND_ASYNC); 
	} 

	public static void StopPlay() 
	{ 
		PlaySound(null, 0, SND_PURGE); 
	} 
}
}
