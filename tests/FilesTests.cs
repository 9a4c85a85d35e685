/*
 * Exercises composition files, stored preferences, tips and the phone-home exchange by driving the
 * same entry points the menus and dialogs use, starting from the state the AppTest base sets up.
 * The tree helper renders a composition node and all its descendants as one string, so a whole
 * composition can be compared before and after a save, a load or a new file. restart calls the
 * base class's Dispose and starts the program again, so any preference written before it has to
 * come back from storage. Tests set what dialogs return through gui's saveFileChoice and answer,
 * and read what was shown from its messages list.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace Wavelet_Tracker.Tests
{
	/// <summary>
	/// Composition files (New, Save As, Open, Properties, autosave), preferences (Configure, tips) and phone home.
	/// </summary>
	public class FilesTests : AppTest
	{
		/// <summary>
		/// A GUID in "N" format has no hyphens, so each test instance gets a fresh folder, and the
		/// trailing separator lets file names be appended by plain concatenation, as in dir + "my
		/// song".
		/// </summary>
		private readonly string dir = Path.Combine(home, "songs-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;

		// the whole tree as text: names, attributes with their types, children
		private static string tree(CompositionNode node) {
			StringBuilder s = new StringBuilder("<" + node.name);
			// Each attribute is written as name=TypeName:value, for example Float=Single:0.25, so
			// a value that comes back as another type, such as a float read as a double, makes the
			// strings differ even when the printed number matches.
			foreach (NodeAttribute a in node.getAttributes()) s.Append(" " + a.name + "=" + (a.data == null ? "null" : a.data.GetType().Name + ":" + a.data));
			s.Append(">");
			// Children are rendered recursively in their stored order, so a reordering also shows
			// up as a difference.
			foreach (CompositionNode c in node.getChildren()) s.Append(tree(c));
			return s.Append("</" + node.name + ">").ToString();
		}

		// starts the program again on the stored preferences, with the program's own GUI subsystem (whose preferences
		// these are) as Entry makes it; its window is only made by runGUI, which is not called
		private void restart() {
			// Dispose runs before the factory is replaced and App.start is called, so the
			// restarted program reads the preferences the test just stored.
			Dispose();
			App.factory = new WindowsSubsystemFactory();
			App.start();
		}

		[Fact]
		public void saveAsThenOpenGivesTheSameTree() {
			// The name holds angle brackets, an equals sign, quotes, a CR LF pair and both
			// slashes, characters a text file format must escape; the round trip checks that each
			// comes back unchanged.
			App.shortcuts.setCompositionName("My <Song> = \"one\"\r\nsecond line / \\ end");
			App.shortcuts.setArrangementLength(48);
			CompositionNode extra = new CompositionNode("Extra Node");
			// Float, long, bool and tab-holding string attributes; tree records their types, so
			// each must be read back as the same type.
			extra.setAttribute("Float", 0.25f);
			extra.setAttribute("Long", 12345678901L);
			extra.setAttribute("Bool", true);
			extra.setAttribute("Text", "tab\there");
			App.composition.getNode("Patterns").addChild(extra);
			string saved = tree(App.composition.head);

			// The chosen path has no extension; the save adds ".wtm", as the File.Exists check
			// below expects.
			gui.saveFileChoice = dir + "my song";
			GtkWindow.saveAsPressed(null, null);
			Assert.True(File.Exists(dir + "my song.wtm"));
			Assert.False(App.shortcuts.compositionHasChanged());

			// New must change the tree, otherwise the equality after loading would prove nothing.
			App.newFile();
			Assert.NotEqual(saved, tree(App.composition.head));
			App.loadFile(dir + "my song.wtm");
			Assert.Equal(saved, tree(App.composition.head));
			// Loading also sets the composition directory to the file's folder, including the
			// trailing separator, and the window's shown name to the composition name.
			Assert.Equal(dir, App.shortcuts.getCompositionDir());
			Assert.Equal(App.shortcuts.getCompositionName(), gui.nameString);
		}

		[Fact]
		public void openingAFileThatCantBeReadSaysSoAndKeepsTheComposition() {
			App.shortcuts.setCompositionName("Kept");
			string file = App.composition.compositionFilename, saved = tree(App.composition.head);

			// Nothing was ever written at this path; the failed load must leave the tree and the
			// filename as they were and show an error naming the path.
			App.loadFile(dir + "missing.wtm");

			Assert.Equal(saved, tree(App.composition.head));
			Assert.Equal(file, App.composition.compositionFilename);
			Assert.Contains(gui.messages.ToArray(), m => ((string)m).StartsWith("Error!: Unable to open '" + dir + "missing.wtm'"));
		}

		[Fact]
		public void newLoadsTheDefaultCompositionUnderAFreeUntitledName() {
			string desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + Path.DirectorySeparatorChar;
			// The desktop folder may be absent in the test home, so it is created before an empty
			// "Untitled 0.wtm" is placed there to take that name.
			Directory.CreateDirectory(desktop);
			File.WriteAllText(desktop + "Untitled 0.wtm", "");
			// Changing name and length first makes the default composition's values
			// distinguishable from the previous state.
			App.shortcuts.setCompositionName("Changed");
			App.shortcuts.setArrangementLength(16);

			GtkWindow.newPressed(null, null);

			Assert.Equal("Untitled", App.shortcuts.getCompositionName());
			// 64 rows is the length of the default composition that New loads.
			Assert.Equal(64, App.shortcuts.getArrangementLength());
			Assert.NotEqual("Untitled 0.wtm", App.composition.compositionFilename);
			Assert.StartsWith("Untitled ", App.composition.compositionFilename);
			Assert.Equal(desktop, App.shortcuts.getCompositionDir());
		}

		[Fact]
		public void shorteningPastACueAsksAndDeletesItOnlyOnYes() {
			CompositionNode track = new CompositionNode("Machine Track");
			track.setAttribute("Machine Name", "Synth");
			track.setAttribute("Track Name", "Track #1");
			// Cues on rows 8 and 40: shortening to 32 rows leaves row 40 beyond the end while row
			// 8 stays inside.
			foreach (int index in new int[] { 8, 40 }) {
				CompositionNode cue = new CompositionNode("Track Command");
				cue.setAttribute("Index", index);
				cue.setAttribute("Pattern Name", "P" + index);
				track.addChild(cue);
			}
			App.shortcuts.getMachineTrackRoot().addChild(track);

			// On a "no" reply the whole change is refused, length and cues alike; on "yes" only
			// the cue past the new end is removed.
			gui.answer = false;
			App.shortcuts.setArrangementLength(32);
			Assert.Equal(64, App.shortcuts.getArrangementLength());
			Assert.Equal(2, track.getChildren().Count);
			Assert.Contains(gui.messages.ToArray(), m => ((string)m).StartsWith("Delete cues?"));

			gui.answer = true;
			App.shortcuts.setArrangementLength(32);
			Assert.Equal(32, App.shortcuts.getArrangementLength());
			Assert.Single(track.getChildren());
			Assert.Equal(8, ((CompositionNode)track.getChildren()[0]).getAttribute("Index"));
		}

		[Fact]
		public void autosaveWritesANumberedBackupBesideTheFileWhenThePreferencesAreReloaded() {
			// The composition must have a file for autosave to write beside it, into a
			// "<name>.backups" folder numbered from 1.
			App.saveFile(dir, "auto.wtm", false);

			// what Configure's OK does: the interval starts again from now (again until the new thread has begun waiting)
			string backup = dir + "auto.wtm.backups" + Path.DirectorySeparatorChar + "1.wtm";
			// Up to 50 reloads with 100 ms between them, about 5 seconds in all, before the
			// existence check decides.
			for (int i = 0; i < 50 && !File.Exists(backup); i++) {
				App.shortcuts.reloadCompositionPrefs();
				Thread.Sleep(100);
			}
			Assert.True(File.Exists(backup));
			// The backup must be an exact copy of the saved file.
			Assert.Equal(File.ReadAllText(dir + "auto.wtm"), File.ReadAllText(backup));
		}

		[Fact]
		public void configuredValuesAreReadBackByAFreshStart() {
			// One preference per subsystem, each a different type (int, long, a string with spaces
			// and an equals sign, double), so storage must keep both the type and the text.
			App.composition.setPreference("Autosave Interval", 20);
			App.audio.setPreference("Buffer Latency", 50000000L);
			App.audio.setPreference("Recording Directory", dir + "rec = here");
			App.window.setPreference("Font Scale", 1.24);

			restart();

			Assert.Equal(20, (int)App.composition.getPreference("Autosave Interval"));
			Assert.Equal(50000000L, (long)App.audio.getPreference("Buffer Latency"));
			Assert.Equal(dir + "rec = here", (string)App.audio.getPreference("Recording Directory"));
			Assert.Equal(1.24, (double)App.window.getPreference("Font Scale"));

			// asking whether a configuration exists makes none
			Assert.False(Preferences.configExists("Never Made"));
			// Asked a second time: had the first query created the configuration, this one would
			// return true.
			Assert.False(Preferences.configExists("Never Made"));
		}

		[Fact]
		public void tipsWrapAroundAndTheReleaseNoteIsStoredOnceShown() {
			// CR LF line ends, leading spaces, quotes and an equals sign, all of which must
			// survive a restart exactly.
			string note = "Welcome to version 0.54 RC4\r\n   The \"VC Phone Home!\" release.\r\n\r\n * a = b\r\n";
			int tips = DYKForm.loadTips().Length;
			Assert.True(tips > 1);

			// Showing the last tip, index tips - 1, stores the next number wrapped to 0; with 10
			// tips, showing tip 9 stores 0. The false argument is stored as the show-tips setting.
			DYKForm.tipShown(tips - 1, note, false);
			restart();
			Assert.Equal(0, (int)App.window.getPreference("DYK Number"));
			Assert.False((bool)App.window.getPreference("Show 'Do You Know' Tips"));
			Assert.Equal(note, (string)App.window.getPreference("DYK Special"));

			// no note shown: the stored one stays, so it is not shown again
			DYKForm.tipShown(0, "", true);
			restart();
			Assert.Equal(1, (int)App.window.getPreference("DYK Number"));
			Assert.Equal(note, (string)App.window.getPreference("DYK Special"));
		}

		[Fact]
		public void phoneHomeTalksToTheServerTheSettingNames() {
			// a loopback address of its own: the stand-in server may hold 127.0.0.1:13666
			TcpListener server = new TcpListener(IPAddress.Parse("127.0.0.2"), 13666);
			// The listener's port is the one phoneHome connects on, since only the server name is
			// configured below.
			server.Start();
			string received = null;
			// The server reads one line, writes one reply and flushes before the client is
			// disposed, so the reply reaches phoneHome before the connection closes.
			Thread serve = new Thread(() => {
				using (TcpClient c = server.AcceptTcpClient()) {
					received = new StreamReader(c.GetStream()).ReadLine();
					StreamWriter w = new StreamWriter(c.GetStream());
					w.WriteLine("VioLet Composer v9.99");
					w.Flush();
				}
			});
			serve.Start();
			try {
				Preferences.setConfigString("PhoneHome", "Server", "127.0.0.2");
				string reply = PhoneHome.phoneHome("CRASH!\r\n\r\nline two", "none");
				// Join waits at most 5 seconds so a client that never connects cannot hang the
				// test; received is read only after it.
				serve.Join(5000);
				Assert.Equal("VioLet Composer v9.99", reply);
				// CR and LF in the message arrive as the two-character texts \r and \n, so the
				// whole message fits on the single line ReadLine takes.
				Assert.Equal("CRASH!\\r\\n\\r\\nline two", received);
			} finally {
				// Stopping in finally frees the port even when an assertion fails.
				server.Stop();
			}
		}
	}
}
