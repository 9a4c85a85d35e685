/*
 * Builds the machine catalogue: it finds every non-hidden .machine source file under the machines
 * directory, compiles each one in memory against the running executable and two core libraries,
 * and test-runs the result before accepting it. Valid definitions go into one list, and failed
 * ones go into another with their error text. Lookups then scan the valid list for the closest
 * match on type, author, version and source hash, and fall back to a dummy machine. The
 * constructor must run before any compile, because it derives the executable name and folder that
 * every compile references.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.CodeDom.Compiler;
using System.Text;
using System.Security.Cryptography;
using Microsoft.CSharp;

namespace Wavelet_Tracker
{ 
    /// <summary>
    /// Contains and manages all machines used in composition.
    /// </summary>
    public class MachineCatalogue : Subsystem
    {
        /// <summary>
        /// Holds MachineDefinition entries that compiled and passed the test run;
        /// getMachineInstance scans them in list order.
        /// </summary>
        private ArrayList machines; //Can't use which binary released as path!
        /// <summary>
        /// Holds MachineDefinition entries that failed to read, compile, instantiate or test, each
        /// carrying its errorString.
        /// </summary>
        private ArrayList failures;
        private static string coreLibName = "CoreObjects.dll";
        private static string memLibName = "UnsafeMemAllocator.dll";
        public static string machinePath;

        /// <summary>
        /// After construction, this is the executable's file name without its folder; joined with
        /// commandPath it becomes the first compiler reference.
        /// </summary>
        private static string commandLine;
        private static string commandPath;

        public MachineCatalogue():base("Catalogue")
        {
            Logger.write("Machine Catalogue constructing.", "Main");
            machines = new ArrayList();
            failures = new ArrayList();
            machinePath = App.applicationDirectory + "machines\\";

            // argv[0] is the executable path; quotes are stripped and ".vshost" is removed so the
            // reference names the executable rather than the debugging host process.
            String[] argList = Environment.GetCommandLineArgs();
            commandLine = argList[0];
            commandLine = commandLine.Replace("\"", "");
            commandLine = commandLine.Replace("'", "");
            commandLine = commandLine.Replace(".vshost", "");

            try
            {
                // Splits the path into its folder, with a trailing separator, and the bare file
                // name. If this throws, the exception is swallowed, commandPath stays unset and
                // commandLine keeps the whole cleaned path.
                commandPath = Directory.GetParent(commandLine).ToString() + System.IO.Path.DirectorySeparatorChar;
                commandLine = commandLine.Replace(commandPath, "");
            }
            catch (Exception e) { }

            SemitoneScaleDefinition semitone = new SemitoneScaleDefinition();
        }

         public override bool initialise()
        {
            Logger.write("Machine Catalogue initialising.", "Machines");
            Logger.push();
            // Fresh lists mean a repeated initialise rebuilds the catalogue from disk instead of
            // appending duplicates.
            machines = new ArrayList();
            failures = new ArrayList();
            readNativeMachines();
            Logger.write("Machine Catalogue initialised.", "Machines");
            Logger.pop();
            return true;
        }

        /// <summary>
        /// Called on initialisation, searches the composition machines directory and 
        /// tells the catalogue to compile the machines it finds in that directory. 
        /// </summary>
        private void readNativeMachines()
        {
            //Create machine path if it doesn't exist
            Directory.CreateDirectory(machinePath);

            // Files are read and compiled one at a time, so start-up time grows with the number of
            // machine files found.
            ArrayList machineFiles = searchForMachines(machinePath, "machine"); // all machine definitions
            for (int j = 0; j < machineFiles.Count; j++) 
            {
                MachineDefinition def = getDef((String)machineFiles[j]);
                if (def.isValid)
                {
                    Logger.write("Adding machine " + def.ToString(false) + " to catalogue.", "Machines");
                    machines.Add(def);    
                }
                else
                {
                    Logger.write("Error loading machine '" + (string) machineFiles[j]+ "'\n\n"+def.errorString, "Machines");
                    failures.Add(def);
                }
            }
        }

        /// <summary>
        /// Returns an string of ArrayList type containing the file paths of all .machine
        /// files in either this directory or a subdirectory of this directory, called by
        /// readNativeMachines.
        /// </summary>
        /// <param name="machinePath">string path</param>
        private ArrayList searchForMachines(string machinePath, string extension)
        {
            // Searches depth-first, listing this folder's files before those of its subfolders. A
            // file or folder flagged Hidden or System is skipped, and skipping a folder also skips
            // its whole subtree.
            ArrayList ret = new ArrayList();
            string[] machineFiles = Directory.GetFiles(machinePath, "*."+extension);
            string[] subdirs = Directory.GetDirectories(machinePath);
            for (int i = 0; i < machineFiles.Length; i++)
            {
                //Verify that file is not hidden / system
                FileAttributes attr = File.GetAttributes(machineFiles[i]);
                bool allowed = true;
                if ((attr & FileAttributes.Hidden) == FileAttributes.Hidden)
                    allowed = false;
                if ((attr & FileAttributes.System) == FileAttributes.System)
                    allowed = false;

                if(allowed)ret.Add(machineFiles[i]);
                
            }
            for (int i = 0; i < subdirs.Length; i++)
            {
                FileAttributes attr = File.GetAttributes(subdirs[i]);
                bool allowed = true;
                if ((attr & FileAttributes.Hidden) == FileAttributes.Hidden )
                    allowed = false;
                if ((attr & FileAttributes.System) == FileAttributes.System )
                    allowed = false;
                if (allowed) 
                    ret.AddRange(searchForMachines(subdirs[i], extension));
                
            }
            return ret;
        }

        /// <param name="machineFile"> string path.</param>
        private MachineDefinition getDef(string machineFile)
        {
            // A read failure becomes a definition carrying the error text rather than an
            // exception, so one unreadable file does not stop the scan.
            string machineCode = "[READ ERROR]";
            try{
                StreamReader sr = File.OpenText(machineFile);
                machineCode = sr.ReadToEnd();
                sr.Close();
            }
            catch (Exception e)
            {
                MachineDefinition def = new MachineDefinition();
                def.machineFilename = machineFile;
                def.errorString = "Unable to read the machine file.\n\n" + e.ToString();
                return def;
            }
            return getDefFromString(machineCode,machineFile);
        }

        public static MachineDefinition getDefFromString(string machineCode, string machineFile)
        {
            // Every failure below returns early with errorString set and isValid false, so the
            // caller always gets a definition. Each return path is matched by a Logger.pop(3), and
            // any new exit must pop too.
            Logger.push(3);
            MachineDefinition def = new MachineDefinition();

            def.machineFilename = machineFile;

            // Now we need to compile and check the code.
            // referencing the machine base class and core libs
            // ( this is going to take a while :/ )
            CompilerParameters p = null;
            CSharpCodeProvider csProvider = null;
            try
            {
                csProvider = new CSharpCodeProvider();
                // We don't use an explicit source due to the possible existence of dependent classes
                String[] args = new String[3];
                // The references are the executable itself, CoreObjects.dll and
                // UnsafeMemAllocator.dll, all taken from the executable's folder.
                args[0] = commandPath + commandLine;
                args[1] = commandPath + coreLibName;
                args[2] = commandPath + memLibName;
                p = new CompilerParameters(args); //Reference main executible itself   
                p.GenerateExecutable = false;
                // The assembly is produced only in memory, and it is kept afterwards through the
                // CompilerResults stored in machineAssembly.
                p.GenerateInMemory = true;
                p.IncludeDebugInformation = false;
                // /unsafe lets machine source use pointer code, and /optimize applies to every
                // compiled machine.
                p.CompilerOptions = "/optimize /unsafe";
            }
            catch (Exception e)
            {
                def.errorString = "Unable to initialise compiler. Out of memory?\n\n" + e.ToString();
                def.isValid = false;
                Logger.pop(3);
                return def;
            }

            CompilerResults results = null;

            try
            {
                results = csProvider.CompileAssemblyFromSource(p, machineCode);
            }
            catch (Exception e)
            {
                def.errorString = "Unknown exception while running compiler. Out of memory?\n\n" + e.ToString();
                def.isValid = false;
                Logger.pop(3);
                return def;
            }
            if (results.Errors.HasErrors) 
            {
                StringBuilder errors = new StringBuilder("Compiler Errors :\r\n");
                foreach (CompilerError error in results.Errors) 
                {
                    errors.AppendFormat("Line {0}, {1}\t: {2}\n", error.Line, error.Column, error.ErrorText);
                }
                def.errorString = "Errors returned during compilation.\n\n"+errors.ToString(); 
                def.isValid = false;
                Logger.pop(3);
                return def;
            }

            MachineBase test = null;


            // Test: create an object using reflexxor
            try
            {
                // Only the first module is searched, and the first concrete MachineBase subtype
                // found wins; a file with several such classes uses whichever one reflection lists
                // first.
                foreach (Type t in results.CompiledAssembly.GetModules()[0].GetTypes())
                    if (typeof(MachineBase).IsAssignableFrom(t) && !t.IsAbstract) { def.typeName = t.FullName; break; }
                // The constructor is called with one string argument, so a machine class needs a
                // public constructor that takes a single string.
                test = (MachineBase)results.CompiledAssembly.CreateInstance(def.typeName, true, BindingFlags.Default, null, new object[1] { "TEST!" }, null, null);
                if (test == null)
                {
                    def.errorString = "Proper instance could not be created - check class correctly extends SoundMachineBase or a subclass thereof (normally MachineConnectableBase).";
                    def.isValid = false;
                    Logger.pop(3);
                    return def;
                }
                //Everything seems normal...
                def.errorString = "[NO ERROR]";
                def.isValid = true;
            } catch (Exception e)
            {
                def.errorString = "Exception whilst creating a SoundMachineBase instance of the machine - check class correctly extends SoundMachineBase or a subclass thereof (normally MachineConnectableBase).\n\n" + e.ToString();
                def.isValid = false;
                Logger.pop(3);
                return def;
            }
            try
            {
                //And run a seek, then produce, to ensure everything is OK.
                MachineParameterisedBase parameterised = (test as MachineParameterisedBase);
                parameterised.seek(0);
                // Produces 1,000,000,000 time units from position zero, which is one second in the
                // nanosecond units that SoundEvent prints.
                parameterised.produce(1000000000L);
                if (!def.isValid)
                {
                    Logger.pop(3);
                    return def;
                }
            }
            catch (Exception e)
            {
                def.errorString = "Exception whilst testing the instance flavour of the machine.\n\n" + e.ToString();
                def.isValid = false;
                Logger.pop(3);
                return def;
            }

            // Identity fields come from the test instance, but the hash comes from the source
            // text, so files with the same declared type, author and version are still told apart
            // by machineCRC.
            def.machineAuthor = test.machineAuthor;
            def.machineCRC = md5Hash(machineCode);
            def.machineType = test.machineType;
            def.machineVersion = test.machineVersion;
            def.machineAssembly = results;
            Logger.pop(3);
            return def;
        }

        public MachineBase getDefaultWire()
        {
            return new WireMachine("");
        }

        /// <param name="type"> string type</param>
        /// <param name="author"> string author</param>
        /// <param name="version"> string version</param>
        /// <param name="CRC"> string CRC</param>
        /// <return>The nearest matching machine to the descriptors given</return>
        public MachineBase getMachineInstance(String type, String author, int version, String CRC)
        {
            // The placeholder has a null type, so the first catalogue entry replaces it whatever
            // its descriptors. With an empty catalogue the placeholder survives, but it is then
            // swapped for the dummy below because no type matched.
            MachineBase closestMatch = new MachineBaseTestImpl(null, null, -1);
            bool typematch = false;
            bool authormatch = false;
            bool versionmatch = false;
            bool CRCmatch = false;

            //Scan all machines in Catalogue and gets nearest match
            for (int i = 0; i < machines.Count; i++)
            {
                MachineDefinition machine = (MachineDefinition)machines[i];
                bool sameType = machine.machineType.Equals(type);
                bool sameAuthor = machine.machineAuthor.Equals(author);
                bool sameVersion = machine.machineVersion.Equals(version);
                // The CRC "#ANY#" accepts any hash, so a request carrying it matches on type,
                // author and version alone.
                bool sameCRC = (machine.machineCRC.Equals(CRC) || CRC.Equals("#ANY#"));
                
                if (closestMatch.machineType == null) closestMatch = machine.getMachine();

                // Levels nest as type, then author, then version, then hash; a later entry
                // replaces the best only while no deeper level has been reached. With entries (X,
                // P, v1) and (X, Q, v2) and a request for X by Q v2, the first entry is taken on
                // type, and the second then replaces it on author and version.
                if (sameType)
                {
                    if (!authormatch)
                    {
                        closestMatch = machine.getMachine();
                        typematch = true;
                    }
                    if (sameAuthor)
                    {
                        if (!versionmatch)
                        {
                            closestMatch = machine.getMachine();
                            authormatch = true;
                        }
                        if (sameVersion)
                        {
                            if (!CRCmatch)
                            {
                                closestMatch = machine.getMachine();
                                versionmatch = true;
                            }
                            if (sameCRC)
                            {
                                closestMatch = machine.getMachine();
                                CRCmatch = true;
                                versionmatch = true;
                            }
                        }
                    }
                }
            }

            if (closestMatch != null)
            {
                // A usable match needs both type and author; a type-only match falls through to
                // the dummy even though closestMatch holds that machine.
                if ((typematch && authormatch))
                {
                    if (versionmatch && CRCmatch)
                    {
                        closestMatch.isExactMatch = true;
                        closestMatch.matchErrorString = null;
                        Logger.write("Returning an instance of "+closestMatch.toShortString(),"Machines");
                    }
                    else
                    {
                        closestMatch.isExactMatch = false;
                        // This instance is built with the requested descriptors only to format
                        // them in the message; it is not returned.
                        MachineBase test = new MachineBaseTestImpl(type, author, version);
                        test.machineDef = new MachineDefinition();
                        test.machineDef.machineCRC = CRC;
                        closestMatch.matchErrorString = "The system could not find an exact match for\r\n\r\n'" + test.ToString(false) + "'\r\n\r\nand has returned the closest match, which was\r\n\r\n'" + closestMatch.ToString(false) + "'.\r\n\r\nThe composition will be updated and if you choose to save it will reference the replacement machines.";
                        Logger.write(closestMatch.matchErrorString, "Machines");
                    }
                }
                else
                {
                    //Return a dummy
                    MachineBase test = new MachineBaseTestImpl(type, author, version);
                    // The dummy keeps the requested type, author and version so the composition
                    // keeps its reference, and isExactMatch is set false.
                    test.matchErrorString = "The system could not find a match for\r\n\r\n'" + test.ToString(false) + "'\r\n\r\nand has returned a dummy machine.";
                    Logger.write(test.matchErrorString, "Machines");
                    closestMatch = test;
                    closestMatch.isExactMatch = false;
                }
            }
            return closestMatch;
        }


        public ArrayList getMachineCatalogue()
        {
            // Returns the catalogue's own list, so callers see, and can alter, its contents.
            return machines;
        }

        public ArrayList getFailureCatalogue()
        {
            return failures;
        }

        /// <return>string path.</return>
        public static string getMachineDirectory()
        {
            return machinePath;
        }

        /// <return>The base text from a class file, usually given to a new inheritor of the abstract class.</return>
        public static string getBasicMachineText(string filebase)
        {
            // On any failure this placeholder text is returned instead of an exception, so callers
            // always get a string.
            string ret = "Error opening default machine file!";
            try
            {
                String systemDir = App.getSystemDirectory();
                StreamReader reader = File.OpenText(systemDir + System.IO.Path.DirectorySeparatorChar + filebase + ".machine");
                ret = reader.ReadToEnd();
                reader.Close();
            }
            catch (Exception e)
            {
            }
            return ret;
        }

        /// <summary>
        /// Produces 32 lowercase hex digits of the MD5 of the source, followed by its length in at
        /// least six hex digits. For a 300-character source the tail is "00012c".
        /// </summary>
        public static string md5Hash(String code)
        {
            // Byte array representation of source string
            MD5 md5 = MD5.Create();
            // Encoding.Default depends on the system code page, so source with non-ASCII
            // characters can hash differently on systems with other code pages.
            byte[] hash = md5.ComputeHash(Encoding.Default.GetBytes(code));
            StringBuilder s = new StringBuilder();
            for (int i = 0; i < hash.Length; i++) s.AppendFormat("{0:x2}", hash[i]);
            //return String representation of dest 
            string retval = s.ToString();
            retval = retval + String.Format("{0:x6}", code.Length);

            return retval;
        }

    }
}
