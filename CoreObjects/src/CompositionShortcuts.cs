/*
 * Gives the rest of the program named accessors over one Composition's node tree, so callers never
 * spell out paths under its head node. The tree has four sections: Arrangement (holding Master
 * Commands and Machine Commands), Wiring (holding Machines and Wires), Patterns and Samples. Most
 * root getters create their node on first access and attach it to its parent, so callers can
 * usually chain them without null checks; getPatternRoot is the exception and returns whatever the
 * composition holds. Machines, arrangement tracks, wires and patterns are linked only by string
 * attributes such as Machine Name, Machine Type and Pattern Name. That is why renaming and removal
 * walk every section that may hold the old string. Several getters also write a default attribute
 * back into the tree the first time they find it missing.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace Wavelet_Tracker
{
    public class CompositionShortcuts
    {
        /// <summary>
        /// Static, so it is shared by every instance, and the shown code only ever increments it.
        /// createNewPattern and clonePattern start their search for a free "Pattern #n" name from
        /// this value, so numbering carries on from the last name found instead of restarting at 1.
        /// </summary>
        private static int patternSerial = 1;
        /// <summary>
        /// Every accessor reads and writes this one composition; apart from the shared pattern
        /// counter, the wrapper keeps no state of its own.
        /// </summary>
        private Composition composition;
        public CompositionShortcuts(Composition comp)
        {
            this.composition = comp;
        }
        public bool compositionHasChanged()
        {
            return composition.hasChanged;
        }
        public bool compositionIsNew()
        {
            return composition.isNewComposition;
        }
        public void setCompositionNotNew()
        {
            composition.isNewComposition = false;
        }
        public void setCompositionChanged(bool val)
        {
            composition.hasChanged = val;
        }
        public string getCompositionName()
        {

            // Only an exception while reading or casting the attribute yields the fixed fallback
            // "G". A null attribute value casts to null and is returned as null.
            try
            {
                return (string)composition.head.getAttribute("Composition Name");
            }
            catch (Exception)
            {
                return "G";
            }
        }
        public string getCompositionDir()
        {
            return composition.compositionPath;
        }
        public void setCompositionName(string name)
        {
            composition.head.setAttribute("Composition Name", name);
        }
        public void reloadCompositionPrefs()
        {
            composition.getPrefs();
        }
        /// <summary>
        /// Looks up Arrangement under the head and creates and attaches it when absent, so the
        /// result is never null. The other arrangement getters build on this method.
        /// </summary>
        public CompositionNode getArrangementRoot()
        {
            CompositionNode arrangementNode = composition.getNode("Arrangement");
            if (arrangementNode == null)
            {
                arrangementNode = new CompositionNode("Arrangement");
                composition.head.addChild(arrangementNode);
            }
            return arrangementNode;
        }
        /// <summary>
        /// Master Commands lives under Arrangement and is created there on first access, so both
        /// levels exist after this call.
        /// </summary>
        public CompositionNode getMasterTrackRoot()
        {
            CompositionNode arrangementNode = getArrangementRoot();
            CompositionNode masterCommands = arrangementNode.getChild("Master Commands");
            if (masterCommands != null)
                return masterCommands;
            masterCommands = new CompositionNode("Master Commands");
            arrangementNode.addChild(masterCommands);
            return masterCommands;
        }
        /// <summary>
        /// The children of Master Commands are the master tracks, including the two tempo track
        /// nodes created by the getters below.
        /// </summary>
        public ArrayList getMasterTracks()
        {
            CompositionNode trackRoot = getMasterTrackRoot();
            if (trackRoot != null)
                return trackRoot.getChildren();
            return null;
        }
        /// <summary>
        /// The tempo track is a named child of Master Commands, created empty on first access; its
        /// own children are the tempo events returned by getTempoBPDMTrack.
        /// </summary>
        public CompositionNode getTempoBPDMTrackRoot()
        {
            CompositionNode trackRoot = getMasterTrackRoot();
            CompositionNode tempoRoot = trackRoot.getChild("Tempo BPDM");
            if (tempoRoot != null)
                return tempoRoot;
            tempoRoot = new CompositionNode("Tempo BPDM");
            trackRoot.addChild(tempoRoot);
            return tempoRoot;
        }
        public ArrayList getTempoBPDMTrack()
        {
            CompositionNode trackRoot = getTempoBPDMTrackRoot();
            if (trackRoot != null)
                return trackRoot.getChildren();
            return null;
        }
        /// <summary>
        /// Same pattern as the BPDM root, but for the node named "Tempo TPDB".
        /// </summary>
        public CompositionNode getTempoTPDBTrackRoot()
        {
            CompositionNode trackRoot = getMasterTrackRoot();
            CompositionNode tempoRoot = trackRoot.getChild("Tempo TPDB");
            if (tempoRoot != null)
                return tempoRoot;
            tempoRoot = new CompositionNode("Tempo TPDB");
            trackRoot.addChild(tempoRoot);
            return tempoRoot;
        }
        public ArrayList getTempoTPDBTrack()
        {
            CompositionNode trackRoot = getTempoTPDBTrackRoot();
            if (trackRoot != null)
                return trackRoot.getChildren();
            CompositionNode masterNode = getMasterTrackRoot();
            if (masterNode != null)
            {
                trackRoot = new CompositionNode("Tempo TPDB");
                masterNode.addChild(trackRoot);
                return trackRoot.getChildren();
            }
            return null;
        }
        /// <summary>
        /// Returns 0 when no length has been stored yet. A stored value is cast straight to int, so
        /// it must be kept as an int, as setArrangementLength does.
        /// </summary>
        public int getArrangementLength()
        {
            CompositionNode arrangementNode = getArrangementRoot();
            if (arrangementNode != null)
            {
                Object val = arrangementNode.getAttribute("Arrangement Length");
                if (val != null)
                    return (int)val;
            }
            return 0;
        }
        /// <summary>
        /// Shortening drops every cue at or past the new length across all machine tracks, asking
        /// the user once before the first removal. If the user declines, the method returns before
        /// anything is removed and before the length is stored, so the arrangement stays as it was.
        /// Example: with length 16, cues at Index 16 and 20 are removed and the cue at Index 15
        /// stays.
        /// </summary>
        public void setArrangementLength(int length)
        {
            bool serious = false;
            CompositionNode machineCommands = composition.getNode("Arrangement/Machine Commands");
            ArrayList machineTracks = machineCommands.getChildren();
            foreach (CompositionNode machTrack in machineTracks)
            {
                ArrayList cues = machTrack.getChildren();
                foreach (CompositionNode cue in cues)
                {
                    // Each cue must carry an int Index; the cast is unchecked.
                    int index = (int)cue.getAttribute("Index");
                    if (index >= length)
                    {
                        // The serious flag makes the question appear at most once per call,
                        // however many cues fall outside the new length.
                        if (!serious)
                        {
                            if (App.window.showQuestion("Are you sure you want to shorten the composition and lose some pattern cues?", "Delete cues?"))
                                serious = true;
                            else
                                return;
                        }
                        machTrack.removeChild(cue);
                    }
                }
            }
            // Reached only when no cue was out of range or the user agreed, so the stored length
            // and the surviving cues always agree.
            CompositionNode  arrangementNode = getArrangementRoot();
            if (arrangementNode != null)
                arrangementNode.setAttribute("Arrangement Length", length);
        }
        /// <summary>
        /// Flattens the cues of every machine track into one new list, keeping track order and then
        /// cue order within each track.
        /// </summary>
        public ArrayList getAllPatternCues()
        {
            CompositionNode machineCommands = composition.getNode("Arrangement/Machine Commands");
            ArrayList machTracks = machineCommands.getChildren();
            ArrayList results = new ArrayList();
            for (int i = 0; i < machTracks.Count; i++)
            {
                CompositionNode machTrack = (CompositionNode)machTracks[i];
                results.AddRange(machTrack.getChildren());
            }
            return results;
        }
        /// <summary>
        /// A cue with no Index, or with an Index at or past the arrangement length, is silently
        /// ignored. Example: with length 32, Index 32 is dropped and Index 31 is accepted. When no
        /// track matches the machine and track names, nothing is added.
        /// </summary>
        public void setArrangementTrackCue(string machineName, string trackName, CompositionNode cue)
        {
            int arrangementLength = getArrangementLength();
            if (cue.getAttribute("Index") == null
                || ((int)cue.getAttribute("Index")) >= arrangementLength)
                return;
            CompositionNode arrTrack = getArrangementTrackRoot(machineName, trackName);
            if (arrTrack != null)
            {
                ArrayList cues = arrTrack.getChildren();
                // At most one cue per Index is kept on a track: any existing cue with the same
                // boxed Index value is removed before the new one is added.
                foreach (CompositionNode oldCue in cues)
                {
                    if (oldCue.getAttribute("Index").Equals(cue.getAttribute("Index")))
                        arrTrack.removeChild(oldCue);
                }
                arrTrack.addChild(cue);
            }
        }
        public ArrayList getArrangementTrackCues(string machineName, string trackName)
        {
            CompositionNode machTrack = getArrangementTrackRoot(machineName, trackName);
            if (machTrack != null)
                return machTrack.getChildren();
            return new ArrayList();
        }
        /// <summary>
        /// A track is matched on both Machine Name and Track Name, and the first match wins. The
        /// null checks let tracks that lack either attribute be skipped. Returns null when nothing
        /// matches, which callers such as getArrangementTrackCues turn into an empty list.
        /// </summary>
        public CompositionNode getArrangementTrackRoot(string machineName, string trackName)
        {
            CompositionNode machineCommands = composition.getNode("Arrangement/Machine Commands");
            ArrayList machTracks = machineCommands.getChildren();
            foreach (CompositionNode machTrack in machTracks)
            {
                if(machTrack.getAttribute("Machine Name")!=null && 
                    machTrack.getAttribute("Machine Name").Equals(machineName))
                    if(machTrack.getAttribute("Track Name")!=null &&
                        machTrack.getAttribute("Track Name").Equals(trackName))
                        return machTrack;
            }
            return null;
        }
        /// <summary>
        /// A machine can own several arrangement tracks, so the cues of every track whose Machine
        /// Name matches are joined in track order.
        /// </summary>
        public ArrayList getMachinePatternCues(string machineName)
        {
            CompositionNode machineCommands = composition.getNode("Arrangement/Machine Commands");
            ArrayList machTracks = machineCommands.getChildren();
            ArrayList results = new ArrayList();
            for (int i = 0; i < machTracks.Count; i++)
            {
                CompositionNode machTrack = (CompositionNode)machTracks[i];
                if (machTrack.getAttribute("Machine Name").Equals(machineName))
                {
                    results.AddRange(machTrack.getChildren());
                }
            }
            return results;
        }
        /// <summary>
        /// Goes from type to cues through the Wiring section. Each machine's Machine Definition
        /// child supplies the type, and that machine's name is then looked up among the arrangement
        /// tracks. Every machine node must have a Machine Definition child.
        /// </summary>
        public ArrayList getMachineTypePatternCues(string typeName)
        {
            ArrayList results = new ArrayList();
            ArrayList machines = getMachines();
             foreach(CompositionNode machine in machines) {
                CompositionNode machDef = machine.getChild("Machine Definition");
                String type = (string)machDef.getAttribute("Machine Type");
                if (typeName.Equals(type))
                {
                    results.AddRange(getMachinePatternCues((string)machine.getAttribute("Machine Name")));
                }
            }
            return results;
        }
        /// <summary>
        /// Removes, from every track of the named machine, each cue that refers to the given
        /// pattern name. Other machines' cues are untouched, even when they use the same pattern
        /// name.
        /// </summary>
        public void removeMachinePatternCues(string machineName, string patternName)
        {
            CompositionNode  machineCommands = composition.getNode("Arrangement/Machine Commands");
            ArrayList machTracks = machineCommands.getChildren();
            for (int i = 0; i < machTracks.Count; i++)
            {
                CompositionNode machTrack = (CompositionNode)machTracks[i];
                if (machTrack.getAttribute("Machine Name").Equals(machineName))
                {
                    ArrayList machCues = machTrack.getChildren();
                    for (int j = 0; j < machCues.Count; j++)
                    {
                        CompositionNode machCue = (CompositionNode)machCues[j];
                        if (machCue.getAttribute("Pattern Name").Equals(patternName))
                        {
                            machTrack.removeChild(machCue);
                            // The local list is kept in step with the node, and j is stepped back
                            // so the cue that moved into this slot is checked next.
                            machCues.Remove(machCue);
                            j--;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Removes whole track nodes, and with them every cue they hold, for the named machine and
        /// track. It reaches the arrangement through the global App.shortcuts instance rather than
        /// this one.
        /// </summary>
        public void removeArrangementTrackCues(string machName, string trackName)
        {
            CompositionNode arrangementNode = App.shortcuts.getArrangementRoot();
            CompositionNode machineCommands = arrangementNode.getChild("Machine Commands");
            ArrayList children = machineCommands.getChildren();
            for (int i = 0; i < children.Count; i++)
            {
                CompositionNode track = (CompositionNode)children[i];
                if (track.getAttribute("Machine Name").Equals(machName))
                {
                    if (track.getAttribute("Track Name").Equals(trackName))
                    {
                        machineCommands.removeChild(track);
                    }
                }
            }
        }
        /// <summary>
        /// Returns the tracks under Arrangement/Machine Commands, creating that node first if
        /// needed.
        /// </summary>
        public ArrayList getMachineTracks()
        {
            CompositionNode machineRoot = getMachineTrackRoot();
            if (machineRoot != null)
                return machineRoot.getChildren();
            return null;
        }
        /// <summary>
        /// Track names are checked for clashes across all machines, not per machine. Example: with
        /// track "Bass" on one machine and "Lead" on another, renaming "Lead" to "Bass" shows a
        /// message and changes nothing. When the name is free, every track named trackName is
        /// renamed, whichever machine owns it.
        /// </summary>
        public void renameTrack(string trackName, string newName)
        {
            ArrayList tracks = getMachineTracks();
            foreach(Object o in tracks)
            {
                CompositionNode mt = (CompositionNode)o;
                if (mt.getAttribute("Track Name").Equals(newName))
                {
                    App.window.showMessage("Another track already has that name.", "Cannot rename");
                    return;
                }
            }
            foreach (Object o in tracks)
            {
                CompositionNode mt = (CompositionNode)o;
                if (mt.getAttribute("Track Name").Equals(trackName))
                    mt.setAttribute("Track Name", newName);
            }
        }
        /// <summary>
        /// Creates Machine Commands under Arrangement on first access, so the tree paths used
        /// elsewhere resolve afterwards.
        /// </summary>
        public CompositionNode  getMachineTrackRoot()
        {
            CompositionNode arrangementNode = getArrangementRoot();
            CompositionNode  machineCommands = arrangementNode.getChild("Machine Commands");
            if (machineCommands != null)
                return machineCommands;
            machineCommands = new CompositionNode("Machine Commands");
            arrangementNode.addChild(machineCommands);
            return machineCommands;
        }
        /// <summary>
        /// A missing bar signature is written back as 4 on first read, so later reads find a stored
        /// value.
        /// </summary>
        public int getArrangementBarSig()
        {
            CompositionNode arrangementNode = getArrangementRoot();
            if (arrangementNode != null)
            {
                Object sig = arrangementNode.getAttribute("Bar Signature");
                if (sig == null)
                {
                    arrangementNode.setAttribute("Bar Signature", 4);
                    return 4;
                }
                return (int)sig;
            }
            return 4;
        }
        /// <summary>
        /// getArrangementRoot never returns null, so the value is always stored.
        /// </summary>
        public void setArrangementBarSig(int val)
        {
            CompositionNode arrangementNode = getArrangementRoot();
            if (arrangementNode != null)
            {
                arrangementNode.setAttribute("Bar Signature", val);
            }
        }
        /// <summary>
        /// Same read-with-default rule as the bar signature: 4 is stored and returned when absent.
        /// </summary>
        public int getArrangementSectionSig()
        {
            CompositionNode arrangementNode = getArrangementRoot();
            if (arrangementNode != null)
            {
                Object sig = arrangementNode.getAttribute("Section Signature");
                if (sig == null)
                {
                    arrangementNode.setAttribute("Section Signature", 4);
                    return 4;
                }
                return (int)sig;
            }
            return 4;
        }
        public void setArrangementSectionSig(int val)
        {
            CompositionNode arrangementNode = getArrangementRoot();
            if (arrangementNode != null)
            {
                arrangementNode.setAttribute("Section Signature", val);
            }
        }
        /// <summary>
        /// Defaults to 2 rather than 4, and the default is stored on first read.
        /// </summary>
        public int getArrangementAccent()
        {
            CompositionNode arrangementNode = getArrangementRoot();
            if (arrangementNode != null)
            {
                Object sig = arrangementNode.getAttribute("Bar Accent");
                if (sig == null)
                {
                    arrangementNode.setAttribute("Bar Accent", 2);
                    return 2;
                }
                return (int)sig;
            }
            return 2;
        }
        public void setArrangementAccent(int val)
        {
            CompositionNode arrangementNode = getArrangementRoot();
            if (arrangementNode != null)
            {
                arrangementNode.setAttribute("Bar Accent", val);
            }
        }
        /// <summary>
        /// The Wiring section holds both the machine definitions and the wires between them; it is
        /// created under the head if missing.
        /// </summary>
        public CompositionNode getAudioPathRoot()
        {
            CompositionNode audioPathRoot = composition.getNode("Wiring");
            if (audioPathRoot != null)
                return audioPathRoot;
            audioPathRoot = new CompositionNode("Wiring");
            composition.head.addChild(audioPathRoot);
            return audioPathRoot;
        }
        /// <summary>
        /// Machines are children of Wiring, and both nodes are created on demand, so the result is
        /// never null.
        /// </summary>
        public CompositionNode  getMachineRoot()
        {
            CompositionNode audioPathRoot = getAudioPathRoot();
            CompositionNode machineRoot = audioPathRoot.getChild("Machines");
            if (machineRoot != null)
                return machineRoot;
            machineRoot = new CompositionNode("Machines");
            audioPathRoot.addChild(machineRoot);
            return machineRoot;
        }
        public ArrayList getMachines()
        {
            CompositionNode machineRoot = getMachineRoot();
            if (machineRoot != null)
                return machineRoot.getChildren();
            return new ArrayList();
        }
        /// <summary>
        /// Wires sit beside Machines under Wiring and are created on demand the same way.
        /// </summary>
        public CompositionNode getWiringRoot()
        {
            CompositionNode audioPathRoot = getAudioPathRoot();
            CompositionNode wireRoot = audioPathRoot.getChild("Wires");
            if (wireRoot != null)
                return wireRoot;
            wireRoot = new CompositionNode("Wires");
            audioPathRoot.addChild(wireRoot);
            return wireRoot;
        }
        public ArrayList getWires()
        {
            CompositionNode wireRoot = getWiringRoot();
            if (wireRoot!=null)
                return wireRoot.getChildren();
            return null;
        }
        /// <summary>
        /// Drops every entry in the list returned by getWires whose From Machine and To Machine
        /// both match. Stepping i back after RemoveAt keeps the next entry from being skipped.
        /// </summary>
        public void removeWires(string from, string to)
        {
            ArrayList wires = getWires();
            for (int i = 0; i < wires.Count; i++)
            {
                CompositionNode wire = (CompositionNode)wires[i];
                if (from.Equals(wire.getAttribute("From Machine"))
                    && to.Equals(wire.getAttribute("To Machine")))
                {
                    wires.RemoveAt(i);
                    i--;
                }
            }
        }
        /// <summary>
        /// Removes a machine in three passes: its arrangement tracks with all their cues, every
        /// wire touching it at either end, and finally its node under Wiring/Machines. Patterns are
        /// keyed by machine type, not name, so they are left in place.
        /// </summary>
        public void removeMachine(string machineName)
        {
            //Remove arrangement Cues
            CompositionNode machineCommands = composition.getNode("Arrangement/Machine Commands");
            // getChildren is re-read on every pass and i is stepped back after each removal, so
            // consecutive matching tracks are all removed.
            for (int i = 0; i < machineCommands.getChildren().Count; i++)
            { 
                CompositionNode machTrack = (CompositionNode)machineCommands.getChildren()[i];
                if (machTrack.getAttribute("Machine Name").Equals(machineName))
                {
                    machineCommands.removeChild(machTrack);
                    i--;
                }
            }
            //Remove wiring
            CompositionNode wiringCommands = getWiringRoot();
            // A wire is dropped if either end names the machine, so no wire is left pointing at a
            // missing machine.
            for (int i = 0; i < wiringCommands.getChildren().Count; i++)
            {
                CompositionNode wire = (CompositionNode)wiringCommands.getChildren()[i];
                if (wire.getAttribute("From Machine").Equals(machineName) 
                    || wire.getAttribute("To Machine").Equals(machineName))
                {
                    wiringCommands.removeChild(wire);
                    i--;
                }
            }
            //Remove machine
            CompositionNode machineRoot = getMachineRoot();
            // Machine names are kept unique by insertMachine, so after the first match i is pushed
            // to the end to stop the loop.
            for (int i = 0; i < machineRoot.getChildren().Count; i++)
            {
                CompositionNode machineDef = (CompositionNode)machineRoot.getChildren()[i];
                if (machineDef.getAttribute("Machine Name").Equals(machineName))
                {
                    machineRoot.removeChild(machineDef);
                    i = machineRoot.getChildren().Count;
                }
            }
        }
        /// <summary>
        /// Rewrites the old name wherever it is stored, in the same three sections removeMachine
        /// walks: arrangement tracks, wire ends and the machine node itself.
        /// </summary>
        public void renameMachine(string machineName, string newName)
        {
            CompositionNode machineCommands = composition.getNode("Arrangement/Machine Commands");
            for (int i = 0; i < machineCommands.getChildren().Count; i++)
            {
                CompositionNode machTrack = (CompositionNode)machineCommands.getChildren()[i];
                if (machTrack.getAttribute("Machine Name").Equals(machineName))
                {
                    machTrack.setAttribute("Machine Name", newName);
                }
            }
            //Rename wiring
            CompositionNode wiringCommands = getWiringRoot();
            for (int i = 0; i < wiringCommands.getChildren().Count; i++)
            {
                CompositionNode wire = (CompositionNode)wiringCommands.getChildren()[i];
                if (wire.getAttribute("From Machine").Equals(machineName))
                {
                    wire.setAttribute("From Machine", newName);
                }
                else if (wire.getAttribute("To Machine").Equals(machineName))
                {
                    wire.setAttribute("To Machine", newName);
                }
            }
            //Rename machine
            CompositionNode machineRoot = getMachineRoot();
            for (int i = 0; i < machineRoot.getChildren().Count; i++)
            {
                CompositionNode machineDef = (CompositionNode)machineRoot.getChildren()[i];
                if (machineDef.getAttribute("Machine Name").Equals(machineName))
                {
                    machineDef.setAttribute("Machine Name", newName);
                }
            }
        }
        /// <summary>
        /// Picks the lowest free "&lt;type&gt; #n" name starting at 1. Example: if "Synth #1" and
        /// "Synth #2" exist, the new machine is "Synth #3". It then builds a Machine node holding
        /// Machine Definition, Parameters and Position children.
        /// </summary>
        public void  insertMachine(float xPos, float yPos, MachineDefinition def)
        {
            String name = def.machineType + " #" + 1;
            int serial = 1;
            while (getMachine(name) != null)
            {
                serial++;
                name = def.machineType + " #" + serial;
            }
            // The Machines node is looked up by path here. The name search above already went
            // through getMachines and getMachineRoot, which create that node when it is missing.
            CompositionNode machineRoot = composition.getNode("Wiring/Machines");
            if (machineRoot != null)
            {
                // New machines start as neither master nor muted; these flags are stored as
                // booleans.
                CompositionNode newMachine = new CompositionNode("Machine");
                newMachine.setAttribute("Machine Name", name);
                newMachine.setAttribute("Master", false);
                newMachine.setAttribute("Muted", false);
                machineRoot.addChild(newMachine);
                CompositionNode machineDef = new CompositionNode("Machine Definition");
                machineDef.setAttribute("Machine Type", def.machineType);
                machineDef.setAttribute("Machine CRC", def.machineCRC);
                machineDef.setAttribute("Machine Author", def.machineAuthor);
                machineDef.setAttribute("Machine Version", def.machineVersion);
                newMachine.addChild(machineDef);
                CompositionNode paramRoot = new CompositionNode("Parameters");
                newMachine.addChild(paramRoot);
                // A fresh instance from the definition supplies the parameter list. Each non-null
                // parameter converts itself into a node under Parameters, so the stored values are
                // whatever that instance holds.
                MachineParameterisedBase machInst = (MachineParameterisedBase)def.getMachine();
                MachineParameter[] parameters = machInst.parameters;
                foreach (MachineParameter param in parameters)
                {
                    if (param != null)
                    {
                        CompositionNode paramNode = param.toCompositionNode();
                        paramRoot.addChild(paramNode);
                    }
                }
                // The position is stored as floats in a child node, separately from the definition
                // and parameters.
                CompositionNode posNode = new CompositionNode("Position");
                posNode.setAttribute("X Pos", xPos);
                posNode.setAttribute("Y Pos", yPos);
                newMachine.addChild(posNode);
            }
        }
        /// <summary>
        /// Returns the first machine node whose Machine Name equals the given name, or null when
        /// there is none.
        /// </summary>
        public CompositionNode getMachine(string machineName)
        {
            ArrayList children = getMachines();
            for (int i = 0; i < children.Count; i++)
            {
                CompositionNode machineDef = (CompositionNode)children[i];
                if (machineName.Equals(machineDef.getAttribute("Machine Name")))
                    return machineDef;
            }
            return null;
        }
        /// <summary>
        /// Adding a wire that matches an existing one on all four attributes (both machines and
        /// both jacks) does nothing, so the same connection never appears twice.
        /// </summary>
        public void addWire(string fromMachine, string fromOutput, string toMachine, string toInput)
        {
            ArrayList wires = getWires();
            for (int i = 0; i < wires.Count; i++)
            {
                CompositionNode wire = (CompositionNode)wires[i];
                if (wire.getAttribute("From Machine").Equals(fromMachine))
                {
                    if (wire.getAttribute("To Machine").Equals(toMachine))
                    {
                        if (wire.getAttribute("From Jack").Equals(fromOutput))
                        {
                            if (wire.getAttribute("To Jack").Equals(toInput))
                            {
                                return;
                            }
                        }
                    }
                }
            }
            CompositionNode wireDef = new CompositionNode("Wire");
            wireDef.setAttribute("From Machine", fromMachine);
            wireDef.setAttribute("To Machine", toMachine);
            wireDef.setAttribute("From Jack", fromOutput);
            wireDef.setAttribute("To Jack", toInput);
            getWiringRoot().addChild(wireDef);
        }
        /// <summary>
        /// The machine must exist, because its node is used without a null check. If it has no
        /// Parameters child, the loop runs over an empty list and null is returned.
        /// </summary>
        public CompositionNode getMachineParameter(string machineName, string parameterName)
        {
            CompositionNode machineDef = getMachine(machineName);
            ArrayList children = new ArrayList();
            CompositionNode paramRoot = machineDef.getChild("Parameters");
            if (paramRoot != null)
                children = paramRoot.getChildren();
            for (int i = 0; i < children.Count; i++)
            {
                CompositionNode param = (CompositionNode)children[i];
                if (param.getAttribute("Name").Equals(parameterName))
                    return param;
            }
            return null;
        }
        /// <summary>
        /// Removes by node reference from Wiring/Wires, so the caller must pass a node taken from
        /// that list.
        /// </summary>
        public void removeWire(CompositionNode wireNode)
        {
            CompositionNode wireRoot = composition.getNode("Wiring/Wires");
            wireRoot.removeChild(wireNode);
        }
        /// <summary>
        /// Unlike the other root getters, this one does not create a missing Patterns node.
        /// </summary>
        public CompositionNode getPatternRoot()
        {
            return composition.getNode("Patterns");
        }
        /// <summary>
        /// Builds a new pattern for the machine's type with length 64 and time signature 4, plus
        /// one Pattern Track per distinct parameter group, and appends it under Patterns.
        /// </summary>
        public void  createNewPattern(MachineParameterisedBase machine)
        {
            CompositionNode parentRoot = getPatternRoot();
            CompositionNode patternRoot = new CompositionNode("Pattern");
            // Pattern names only need to be unique within a machine type, so the search checks the
            // name together with that type and bumps the shared counter until the name is free.
            // The counter is not advanced after use; the next call finds this pattern and moves
            // on.
            while (App.shortcuts.getPatternDef(machine.machineType, "Pattern #" + patternSerial) != null)
                patternSerial++;
            patternRoot.setAttribute("Pattern Name", "Pattern #" + patternSerial);
            patternRoot.setAttribute("Pattern Length", 64);
            patternRoot.setAttribute("Pattern TimeSig", 4);
            patternRoot.setAttribute("Pattern Type", machine.machineType);
            // Copying into a List lets parameters be removed while grouping without touching the
            // machine's own array.
            List<MachineParameter> parameters = new List<MachineParameter>(machine.parameters);
            // Takes the first remaining parameter, then removes every other parameter of the same
            // group, so each group yields exactly one track in first-seen order. Example: groups
            // A, B, A, B produce two tracks, for A and for B.
            while (parameters.Count > 0)
            {
                MachineParameter param = parameters[0];
                parameters.RemoveAt(0);
                for (int j = 0; j < parameters.Count; j++)
                {
                    MachineParameter param2 = parameters[j];
                    if (param2.parameterGroup == param.parameterGroup)
                    {
                        parameters.RemoveAt(j);
                        j--;
                    }
                }
                CompositionNode patternTrack = new CompositionNode("Pattern Track");
                patternTrack.setAttribute("GroupNum", param.parameterGroup);
                // The Global group's track is named "Global", and every other group's track starts
                // as "Track #1".
                if (param.parameterGroup == ParameterGroup.Global)
                    patternTrack.setAttribute("TrackName", "Global");
                else
                    patternTrack.setAttribute("TrackName", "Track #1");
                patternRoot.addChild(patternTrack);
            }
            parentRoot.addChild(patternRoot);
        }
        /// <summary>
        /// Returns null when the composition has no Patterns node, because getPatternRoot does not
        /// create one.
        /// </summary>
        public ArrayList getPatterns()
        {
            CompositionNode patternRoot = getPatternRoot();
            if (patternRoot != null)
                return patternRoot.getChildren();
            return null;
        }
        /// <summary>
        /// Defaults to 2 and stores it on first read. createNewPattern does not set an accent, so
        /// new patterns get the default here.
        /// </summary>
        public int getPatternAccent(CompositionNode patternDef)
        {
            Object val = patternDef.getAttribute("Pattern Accent");
            if (val == null)
            {
                patternDef.setAttribute("Pattern Accent", 2);
                return 2;
            }
            return (int)val;
        }
        /// <summary>
        /// createNewPattern already sets 4, so the default only applies to patterns that lack the
        /// attribute.
        /// </summary>
        public int getPatternTimesig(CompositionNode patternDef)
        {
            Object val = patternDef.getAttribute("Pattern TimeSig");
            if (val == null)
            {
                patternDef.setAttribute("Pattern TimeSig", 4);
                return 4;
            }
            return (int)val;
        }
        /// <summary>
        /// Also unset by createNewPattern, so new patterns receive 4 on first read.
        /// </summary>
        public int getPatternBarsig(CompositionNode patternDef)
        {
            Object val = patternDef.getAttribute("Pattern Barsig");
            if (val == null)
            {
                patternDef.setAttribute("Pattern Barsig", 4);
                return 4;
            }
            return (int)val;
        }
        /// <summary>
        /// A pattern is identified by name and type together. Two machine types can each have a
        /// "Pattern #1", and this returns the one for the given type.
        /// </summary>
        public CompositionNode getPatternDef(string machineType, string patternName)
        {
            ArrayList patterns = getPatterns();
            for (int i = 0; i < patterns.Count; i++)
            {
                CompositionNode pattern = (CompositionNode)patterns[i];
                if (pattern.getAttribute("Pattern Name").Equals(patternName)
                    && pattern.getAttribute("Pattern Type").Equals(machineType))
                    return pattern;
            }
            return null;
        }
        /// <summary>
        /// Patterns are shared by all machines of a type, so a machine's patterns are those whose
        /// Pattern Type equals its Machine Type. The machine must exist and must have a Machine
        /// Definition child.
        /// </summary>
        public ArrayList getPatterns(string machineName)
        {
            CompositionNode machineNode = getMachine(machineName);
            CompositionNode machineDef = machineNode.getChild("Machine Definition");
            String machineType = (String)machineDef.getAttribute("Machine Type");
            ArrayList patterns = getPatterns();
            ArrayList results = new ArrayList();
            for (int i = 0; i < patterns.Count; i++)
            {
                CompositionNode pattern = (CompositionNode)patterns[i];
                if (pattern.getAttribute("Pattern Type").Equals(machineType))
                {
                    results.Add(pattern);
                }
            }
            return results;
        }
        /// <summary>
        /// Filters the list returned by getChildren in place, keeping only entries whose Parameter
        /// attribute equals parameterName. Stepping i back after each removal keeps the next entry
        /// from being skipped.
        /// </summary>
        public ArrayList getTrackData(CompositionNode trackDef, string parameterName)
        {
            ArrayList results = trackDef.getChildren();
            for (int i = 0; i < results.Count; i++)
            {
                CompositionNode cueNode = (CompositionNode)results[i];
                if (!parameterName.Equals(cueNode.getAttribute("Parameter")))
                {
                    results.RemoveAt(i);
                    i--;
                }
            }
            return results;
        }
        /// <summary>
        /// Places a command in a pattern track, replacing any earlier command with the same Index
        /// and Parameter. Commands for other parameters at the same Index are kept.
        /// </summary>
        public void setPatternCommand(CompositionNode pattern, CompositionNode track, CompositionNode  newNode)
        {
            // Commands at or past the pattern length are ignored. Example: with length 64, Index
            // 63 is stored and Index 64 is dropped.
            int insertion = (int)newNode.getAttribute("Index");
            int len = (int)pattern.getAttribute("Pattern Length");
            if (insertion >= len)
                return;
            string param = (string)newNode.getAttribute("Parameter");
            ArrayList nodes = track.getChildren();
            foreach (CompositionNode node in nodes)
            {
                if (node.getAttribute("Index") != null)
                {
                    if ((int)node.getAttribute("Index") == insertion
                        && node.getAttribute("Parameter").Equals(param))
                        track.removeChild(node);
                }
            }
            track.addChild(newNode);
        }
        /// <summary>
        /// Track names fall back first to "Track #" plus the TrackNum attribute, then to "Track
        /// #1". The chosen name is stored so later reads find TrackName directly; a missing
        /// GroupNum reads as 0 but is not stored.
        /// </summary>
        public void getTrackInfo(CompositionNode track, out int groupNum, out string trackName)
        {
            Object nameVal = track.getAttribute("TrackName");
            if (nameVal != null)
                trackName = (string)nameVal;
            else
            {
                Object num = track.getAttribute("TrackNum");
                if (num != null)
                    trackName = "Track #" + num;
                else
                    trackName = "Track #1";
                track.setAttribute("TrackName", trackName);
            }
            Object groupVal = track.getAttribute("GroupNum");
            if (groupVal != null)
                groupNum = (int)groupVal;
            else
            {
                groupNum = 0;
            }
        }
        /// <summary>
        /// Removes the pattern node only; arrangement cues that name it are left to
        /// removeMachinePatternCues.
        /// </summary>
        public void removePatternData(CompositionNode pattern)
        {
            getPatternRoot().removeChild(pattern);
        }
        /// <summary>
        /// Duplicates a pattern under the next free "Pattern #n" name for the same type. The
        /// pattern node is copied and each child track is added through copyRecursive, so the
        /// clone's commands are separate nodes from the original's.
        /// </summary>
        public void  clonePattern(CompositionNode pattern)
        {
            CompositionNode parentRoot = getPatternRoot();
            CompositionNode patternRoot = pattern.copy();
            while (App.shortcuts.getPatternDef((string)pattern.getAttribute("Pattern Type"), "Pattern #" + patternSerial) != null)
                patternSerial++;
            // Post-increment moves the shared counter past the name just taken.
            patternRoot.setAttribute("Pattern Name", "Pattern #" + patternSerial++);
            ArrayList tracks = pattern.getChildren();
            foreach (CompositionNode track in tracks)
            {
                patternRoot.addChild(track.copyRecursive());
            }
            parentRoot.addChild(patternRoot);
        }
        public List<CompositionNode> getPatternTracks(CompositionNode patternDef)
        {
            return patternDef.getChildren("Pattern Track");
        }
        /// <summary>
        /// Collects copies of every Command whose Index equals tickIndex across all tracks, tagging
        /// each copy with its track's name. Because copies are returned, the stored pattern is
        /// never altered during playback.
        /// </summary>
        public ArrayList getPatternCommandsForPlayback(CompositionNode patternDef, int tickIndex)
        {
            ArrayList results = new ArrayList();
            foreach (CompositionNode patternTrack in getPatternTracks(patternDef))
            {
                string trackName = (string)patternTrack.getAttribute("TrackName");
                List<CompositionNode> commands = patternTrack.getChildren("Command");
                foreach (CompositionNode command in commands)
                {
                    // int.Equals(object) is true only for a boxed int of the same value, so a
                    // missing Index or one stored as another numeric type never matches.
                    if (tickIndex.Equals(command.getAttribute("Index")))
                    {
                        CompositionNode newNode = command.copy();
                        newNode.setAttribute("Track", trackName);
                        results.Add(newNode);
                    }
                }
            }
            return results;
        }
        /// <summary>
        /// Samples sit directly under the head and are created there on first access.
        /// </summary>
        public CompositionNode getSampleRoot()
        {
            CompositionNode res = composition.getNode("Samples");
            if (res != null)
                return res;
            res = new CompositionNode("Samples");
            composition.head.addChild(res);
            return res;
        }
        /// <summary>
        /// Matches the boxed int Sample Number, so at most the first sample with that number is
        /// returned, or null when none has it.
        /// </summary>
        public CompositionNode  getSampleDef(int sampleNum)
        {
            CompositionNode sampRoot = getSampleRoot();
            ArrayList sampleDefs = sampRoot.getChildren();
            foreach (CompositionNode sampleDef in sampleDefs)
            {
                if (sampleNum.Equals(sampleDef.getAttribute("Sample Number")))
                {
                    return sampleDef;
                }
            }
            return null;
        }
        /// <summary>
        /// Marks the composition changed even when no sample had that number.
        /// </summary>
        public void clearSample(int sampleNum)
        {
            if (getSampleDef(sampleNum) !=null)
            {
                getSampleRoot().removeChild(getSampleDef(sampleNum));
            }
            setCompositionChanged(true);
        }
        /// <summary>
        /// Replaces any sample already using the number, then stores the new one tagged with that
        /// number, so each number maps to at most one node.
        /// </summary>
        public void setSample(int sampleNum, Sample sample) {
            if (getSampleDef(sampleNum) != null)
                clearSample(sampleNum);
            // The sample writes its data into its own node before that node is taken and attached
            // under Samples.
            sample.writeDataToNode();
            CompositionNode node = sample.sampleNode;
            node.setAttribute("Sample Number", sampleNum);
            CompositionNode sampRoot = getSampleRoot();
            sampRoot.addChild(node);
            setCompositionChanged(true);
        }
    }
}
