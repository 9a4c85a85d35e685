/// <summary>
/// The composition system 
/// </summary>
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using System.Text;
using System.Globalization;
using System.Collections.Generic;

namespace Wavelet_Tracker {
    /// <summary>
    /// Owns the composition tree, reads and writes it in a tag-based text format, and runs the
    /// auto-save thread.
    /// </summary>
    public class Composition : Subsystem {

	    public CompositionNode head;
	    public string compositionFilename = "Untitled 0.wtm";
	    public string compositionPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + Path.DirectorySeparatorChar;
	    public static NumberFormatInfo numberFormat = NumberFormatInfo.InvariantInfo;

	    /// <summary>
	    /// These starting values are replaced by the preferences when initialise calls getPrefs.
	    /// </summary>
	    private int autosaveInterval = 5;           // How often do we auto-save? Now this is a varianle so users can change it
	    private int autosaveCount = 3;		        // How many auto-saves do we keep? Now this is a varianle so users can change it
	    private int autosaveNumber = 0;		        // This is the ID of the current auto-save - up to autosaveCount
	    private int autosaveTimer = 0;		        // Timer that keeps the auto-save loop going

	    private static bool hasLoadedDefault = false;
	    public bool hasChanged = false;             // Has the Composition changed?
	    public bool isNewComposition = false;       // Special flag, set when the composition is brand new.

        /// <summary>
        /// Registers the two auto-save preferences, with defaults of 10 minutes and 5 copies.
        /// </summary>
        public Composition()
            : base("Composition") {
	        Logger.write("Composition object constructing.", "Main");
	        SystemPreference pref = new SystemPreference();
		    pref.prefName = "Autosave Interval";
		    pref.prefValue = 10;
		    pref.prefOptions = new PreferenceOption[6];
		    pref.prefOptions[0] = new PreferenceOption("2 mins", 2);
		    pref.prefOptions[1] = new PreferenceOption("5 mins", 5);
		    pref.prefOptions[2] = new PreferenceOption("10 mins", 10);
		    pref.prefOptions[3] = new PreferenceOption("20 mins", 20);
		    pref.prefOptions[4] = new PreferenceOption("1 hour", 60);
		    pref.prefOptions[5] = new PreferenceOption("2 hours", 120);
		    systemPrefs.Add(pref);

            pref = new SystemPreference();
		    pref.prefName = "Autosave Count";
		    pref.prefValue = 5;
		    pref.prefOptions = new PreferenceOption[5];
		    pref.prefOptions[0] = new PreferenceOption("2 copies", 2);
		    pref.prefOptions[1] = new PreferenceOption("5 copies", 5);
                pref.prefOptions[2] = new PreferenceOption("10 copies", 10);
		    pref.prefOptions[3] = new PreferenceOption("30 copies", 30);
		    pref.prefOptions[4] = new PreferenceOption("100 copies", 100);
		    systemPrefs.Add(pref);
        }

	    /// <summary>
	    /// Start the Composition system working on auto-save...
	    /// </summary>
	    /// <returns></returns>
        public override bool initialise() {
	        Logger.write("Composition object initialising.", "Composition");
	        Logger.push();
	        Logger.write("Composition object initialised, starting autosave thread.", "Composition");

	        // Get the preference.
	        getPrefs();
		
	        // Preferences are read before the thread starts, so its first wait uses the configured
	        // interval.
	        ThreadStart autosaveLoopStart = new ThreadStart(autosaveLoop);
	        Thread autosaveLoopThread = new Thread(autosaveLoopStart);
	        autosaveLoopThread.Name = "Auto-save";
            autosaveLoopThread.Priority = ThreadPriority.Lowest;
	        autosaveLoopThread.Start();
	        Logger.pop();
	        return true;
        }

	    /// <summary>
	    /// Refresh auto-save preferences.
	    /// </summary>
	    public void getPrefs() {
		    autosaveInterval = (int)getPreference("Autosave Interval");
		    autosaveCount = (int)getPreference("Autosave Count");
		    // Zeroing the timer ends the current wait in autosaveLoop within a second. A save then
		    // happens at once, and the next wait uses the new interval.
		    autosaveTimer = 0;
	    }

	    /// <summary>
	    /// Makes a new composition (loaded on startup) or loads the default one from the application directory.
	    /// </summary>
	    public void loadDefault() {
		    Logger.write("Composition object loading default composition.", "Composition");

		    // The first call loads a file opened from Explorer or autoload.wtm. Every later call,
		    // including the retry after a failure, loads default.wtm.
		    if (hasLoadedDefault) {
			    // Use deserialise() to sort out anything else.
			    deserialise(App.getSystemDirectory(), "default.wtm");
		    } else {
			    try {
				    // Check for command line arguments.
                    if (App.openingFileFromExplorer != null)
                    {
                        string tempFile = App.openingFileFromExplorer;
					    string tempDir = System.IO.Directory.GetParent(tempFile).ToString() + Path.DirectorySeparatorChar;
					    // deserialise joins path and file directly, so the directory part, with
					    // its trailing separator, is stripped from the name.
					    tempFile = tempFile.Replace(tempDir, "");

					    deserialise(tempDir, tempFile);
					    hasLoadedDefault = true;
					    // Returning here keeps the opened file's own name and path. The other
					    // branches fall through to the Untitled renaming below.
					    return;
				    }

				    deserialise(App.getSystemDirectory(), "autoload.wtm");
				    hasLoadedDefault = true;
			    } catch (Exception) {
				    App.window.showMessage("Unable to load the auto-load composition. The application will attempt to create an empty composition...", "Error!");
				    // Set before the retry so the recursive call takes the default.wtm branch. A
				    // failure there is not caught and propagates to the caller.
				    hasLoadedDefault = true;
				    loadDefault();
			    }
		    }
		// Now change the file name and path
		    compositionFilename = "Untitled 0.wtm";
		    compositionPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop)+Path.DirectorySeparatorChar;
		    int counter = 0;
		    // Picks the first free name on the desktop, e.g. "Untitled 2.wtm" when Untitled 0 and
		    // 1 exist.
		    while (File.Exists(compositionPath + compositionFilename)) {
			    counter++;
			    compositionFilename = "Untitled "+counter+".wtm";
		    }
	    }

	    /// <summary>
	    /// Gets a node based on its path.
	    /// </summary>
	    /// <param name="nodePath"></param>
	    /// <returns></returns>
	    public CompositionNode getNode(string nodePath) {
		    // A placeholder head makes lookups return null instead of throwing when nothing is
		    // loaded.
		    if (head == null) head = new CompositionNode("BROKEN!");
		    // Segments are matched below head, never against head itself. "Arrangement/Machine
		    // Commands" means head, then Arrangement, then Machine Commands.
		    string[] pathParts = nodePath.Split('/');
		    CompositionNode thisNode = head;
		    for (int i=0; i<pathParts.Length; i++) {
			    thisNode = thisNode.getChild(pathParts[i]);
			    if (thisNode == null) return null;
		    }
		    return thisNode;
	    }

	    /// <summary>
	    /// Serialises the whole composition to a file.
	    /// </summary>
	    /// <param name="path"></param>
	    /// <param name="file"></param>
	    public void serialise(bool isAutoSave) {
		    string fileName = compositionPath + compositionFilename;
		    if (isAutoSave) {
			    // Example: "Song.wtm" autosaves to "Song.wtm.backups/3.wtm" beside it, one file
			    // per slot number.
			    fileName = fileName + ".backups" + Path.DirectorySeparatorChar + autosaveNumber + ".wtm";
		    }
		    Logger.write("Saving composition to '" + fileName + "'", "Composition");

		    string directory = Path.GetDirectoryName(fileName);
		    // GetDirectoryName gives an empty string for a bare file name, and CreateDirectory
		    // would reject it.
		    if (!Directory.Exists(directory) && directory != "") {
			    Directory.CreateDirectory(directory);
		    }

		    using (StreamWriter writer = File.CreateText(fileName)) {
			    if (head != null) doSerialiseRecursive(writer, head, 0); else writer.WriteLine("[EMPTY]");
		    }
		    // Only a manual save clears the changed flag. An autosave leaves the composition
		    // marked as unsaved.
		    if (!isAutoSave) hasChanged = false;
	    }

	    /// <summary>
	    /// Recursively saves out the composition starting with the root
	    /// </summary>
	    /// <param name="path"></param>
	    /// <param name="file"></param>
	    private void doSerialiseRecursive(StreamWriter w, CompositionNode node, int indent) {
		    // Sort out some indenting.
		    string indentS = "";
		    for (int i=0; i<indent; i++) indentS += " ";

		    // Names and values go through uuenc, so they contain none of the space, '<', '>', '/'
		    // and '=' characters that the parser treats as delimiters.
		    string nodeName = uuenc(node.name);
		    string nodeAttsStr = getAttStr(node);

		    w.WriteLine(indentS + "<" + nodeName + nodeAttsStr + ">");

		    ArrayList children = node.getChildren();
		    for (int i=0; i<children.Count; i++) {
			    CompositionNode child = (CompositionNode)children[i];
			    doSerialiseRecursive(w, child, indent + 1);
		    }

		    w.WriteLine(indentS + "</" + nodeName + ">");
	    }

	    /// <summary>
	    /// Deserialise an entire composition from a file.
	    /// </summary>
	    /// <param name="path"></param>
	    /// <param name="file"></param>
	    public void deserialise(string path, string file) {
		    string doc;
		    using (StreamReader reader = File.OpenText(path+file)) doc = reader.ReadToEnd();
            compositionFilename = file;
		    compositionPath = path;

		    // The placeholder stays as head only if the file holds no tag. The first top-level tag
		    // replaces it.
		    head = new CompositionNode("[LOADING]");

		    char[] chars = doc.ToCharArray();

		    StringBuilder cursor = new StringBuilder();
		    bool openAngleFlag = false;
		    bool startingTag = false;
		    bool endingTag = false;
		    bool attCollect = false;
		    bool attData = false;

		    // Open tags are pushed and closing tags pop, so the top is always the node receiving
		    // attributes and children.
		    Stack parentStack = new Stack();
		    NodeAttribute curAtt = null;

		    Logger.write("Deserialising a composition from '"+path+file+"'. You need verbosity up around 25 to see the log of this.", "Loader");
		    Logger.push(20);

		    // Hand-written parser with these states: outside a tag, reading a tag name
		    // (startingTag), reading an attribute name (attCollect) and reading an attribute value
		    // (attData). Text outside tags is ignored. Example: "<Pattern Pattern\sLength=I64>"
		    // makes node Pattern with "Pattern Length" = 64 as an int.
		    for (int i=0; i<chars.Length; i++) {
			    char c = chars[i];
			    if (openAngleFlag) {
				    if (startingTag) {
					    if (c == '>') {
						    if (endingTag) {
							    if (parentStack.Count > 0) {
								    parentStack.Pop();								    
							    } else {
								    // Weird ending node with no start node???
								    string cName = uudec(cursor.ToString());
							    }
						    } else {
							    // This tag has ended and has no attributes - it may have childen, just makes a new
							    // node object and adds it to the current stack object.
							    string cName = uudec(cursor.ToString());
							    CompositionNode node = new CompositionNode(cName);
							    if (parentStack.Count > 0) {
								    CompositionNode parent = (CompositionNode)parentStack.Peek();
								    parent.addChild(node);
							    } else {
								    this.head = node;
							    }
							    parentStack.Push(node);
						    }
						    startingTag = false;
						    openAngleFlag = false;
						    cursor = new StringBuilder();
					    } else if (c == ' ') {
						    // This tag is being followed by attributes - so make a node and put it up the stack
						    // if it's not an ending node, otherwise just collapse the stack instead.
						    startingTag = false;
						    attCollect = true;
						    // Don't make node if this is a closing node
						    if (!endingTag) {
							    string cName = uudec(cursor.ToString());
							    CompositionNode node = new CompositionNode(cName);
							    if (parentStack.Count > 0) {
								    CompositionNode parent = (CompositionNode)parentStack.Peek();
								    parent.addChild(node);
							    } else {
								    head = node;
							    }
							    parentStack.Push(node);
							    cursor = new StringBuilder();
						    } else {
							    // The starting tag is finished, now just collapse the stack because it's a close tag.
							    parentStack.Pop();
						    }
					    } else if (c == '/') {
						    // This is an ending tag.
						    endingTag = true;
					    } else {
						    // Any '/' inside a tag name marks the whole tag as closing, which is
						    // why uuenc escapes '/'.
						    cursor.Append(c);
					    }
				    } else if (attCollect) {
					    // We're looking for an attribute name...
					    // Closing attribute tag
					    if (c == '=') {
						    string cName = uudec(cursor.ToString());
						    curAtt = new NodeAttribute(cName, null);
						    cursor = new StringBuilder();
						    attData = true;
						    attCollect = false;
					    } else {
						    // Otherwise don't break out and eat the char...
						    cursor.Append(c);
					    }
				    } else if (attData) {
					    // Save the current attribute to the stack (maybe with its data...)
					    if (c == ' ' || c == '>') {
						    // We may have grabbed attribute data...
						    string text = uudec(cursor.ToString());
						    if (text.Length == 0) {
                                curAtt.data = null;
						    } else {
							    string typeChar = text.Substring(0, 1);
							    text = text.Substring(1, text.Length - 1);
							    try {
								    if (typeChar.Equals("D")) curAtt.data = Single.Parse(text, numberFormat);
								    else if (typeChar.Equals("I")) curAtt.data = Int32.Parse(text, numberFormat);
								    else if (typeChar.Equals("S")) curAtt.data = text;
								    else if (typeChar.Equals("B")) curAtt.data = Boolean.Parse(text);
								    else if (typeChar.Equals("L")) curAtt.data = Int64.Parse(text, numberFormat);
							    } catch {
								    curAtt.data = null;
							    }
						    }
						    attData = false;
						    cursor = new StringBuilder();					
						    // A space means another attribute follows. '>' ends the tag and leaves
						    // the node on the stack as parent for the children that follow.
						    openAngleFlag = c == ' ';
						    attCollect = c == ' ';
						    // Attributes always go to the node most recently opened.
						    CompositionNode parent = (CompositionNode)parentStack.Peek();
						    parent.setAttribute(curAtt.name, curAtt.data);
					    } else {
						    // Otherwise don't break out and eat the char...
						    cursor.Append(c);
					    }
				    }
			    } else {
				    if (c == '<') {
					    openAngleFlag = true;
					    startingTag = true;
					    endingTag = false;
					    attCollect = false;
					    attData = false;
					    cursor = new StringBuilder();
				    }
			    }
		    }
		    Logger.pop(20);
		    // A freshly loaded composition counts as unchanged.
		    hasChanged = false;
	    }

	    /// <summary>
	    /// Do some encoding on the string to make sure special chars don't appear.
	    /// </summary>
	    /// <param name="val"></param>
	    /// <returns></returns>
	    private string uuenc(string val) {
		    // Backslash is escaped first so that the backslashes added by the later replacements
		    // are not escaped again.
		    string str = val;
		    str = str.Replace(@"\", @"\b");	// Make sure this one's first!
		    str = str.Replace(@"<", @"\l");
		    str = str.Replace(@">", @"\g");
		    str = str.Replace("\n", @"\n");
		    str = str.Replace("\r", @"\r");
		    str = str.Replace("\"", @"\q");
		    str = str.Replace(@" ", @"\s");
		    str = str.Replace(@"/", @"\f");
		    str = str.Replace("\t", @"\t");
		    str = str.Replace(@"=", @"\e");
		    return str;
	    }

	    /// <summary>
	    /// Do some encoding on the string to make sure special chars don't appear.
	    /// </summary>
	    /// <param name="val"></param>
	    /// <returns></returns>
	    private string uudec(string val) {
		    // Example: a literal backslash followed by 'l' encodes to "\bl". Decoding "\b" first
		    // would turn that into "\l" and then into '<'.
		    string str = val;
		    str = str.Replace(@"\l", @"<");
		    str = str.Replace(@"\g", @">");
		    str = str.Replace(@"\n", "\n");
		    str = str.Replace(@"\r", "\r");
		    str = str.Replace(@"\q", "\"");
		    str = str.Replace(@"\s", @" ");
		    str = str.Replace(@"\f", @"/");
		    str = str.Replace(@"\e", @"=");
		    str = str.Replace(@"\t", "\t");
		    str = str.Replace(@"\b", @"\");	// Make sure this one's LAST!
		    return str;
	    }

	    /// <summary>
	    /// Gets as attribute string, sorting out the type etc.
	    /// </summary>
	    /// <param name="node"></param>
	    /// <returns></returns>
	    private string getAttStr(CompositionNode node) {
		    string retString = "";
		    ArrayList atts = node.getAttributes();

		    for (int i=0; i<atts.Count; i++) {
			    NodeAttribute att = (NodeAttribute)atts[i];
			    // Invariant formatting keeps '.' as the decimal separator, so Single.Parse with
			    // the same format reads it back.
			    string chars = String.Format(numberFormat, "{0}", att.data);
			    // Only float gets D. A double or any other type is written as S with its text and
			    // reads back as a string. A null value formats as empty, is written as "S" alone
			    // and reads back as an empty string rather than null.
			    if (att.data is float) chars = "D" + chars; else
			    if (att.data is int) chars = "I" + chars; else
			    if (att.data is bool) chars = "B" + chars; else
			    if (att.data is long) chars = "L" + chars; else
			    chars = "S" + chars;
			    retString = retString + " " + uuenc(att.name) + "=" + uuenc(chars);
		    }
		    return retString;
	    }

	    /// <summary>
	    /// Loop for auto-saving so you never lose your work.
	    /// </summary>
	    public void autosaveLoop() {
		    Logger.write("Auto-save thread is starting.", "Auto-save");
		    Logger.push(5);

		    try {

			    while(App.isRunning) {
				    // Waits in one-second steps so a shutdown is noticed within about a second,
				    // not after the full interval.
				    autosaveTimer = autosaveInterval * 60;
				    while (autosaveTimer > 0 && App.isRunning) {
					    Thread.Sleep(1000);
					    autosaveTimer --;
				    }

				    if (App.isRunning) {
					    Logger.write("Auto-save thread is saving.", "Auto-save");
					    // Taking the modulo before the increment keeps the slot in
					    // 1..autosaveCount, e.g. with 5 copies: 1,2,3,4,5,1. A count of zero
					    // throws here and ends in the catch below.
					    autosaveNumber = autosaveNumber % autosaveCount;
					    autosaveNumber++;
					    App.saveFile(null, null, true);
				    }
			    }
		    } catch (Exception e) {
			    App.isRunning = false;
			    string errSt = "The application crashed while AUTOSAVING:\r\n\r\n" + e.ToString() + "\r\n\r\nPlease report this error to the development team.";
			    Logger.writeError(errSt, "Autosave");
                ErrorDialog.Show(errSt);
            }
		    Logger.write("Auto-save thread is exiting.", "Auto-save");
		    Logger.pop(5);
            Logger.write("Auto-save thread is exiting.", "Auto-save");
	    }

    }
}
