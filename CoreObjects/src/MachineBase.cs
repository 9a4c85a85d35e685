/*
 * Holds a machine's identifying descriptors and its definition, and formats them either as an
 * instance label or as a version description that includes the definition's hash. A new instance
 * counts as an exact match until the catalogue sets otherwise.
 */
using System;
using System.Security.Cryptography;

namespace Wavelet_Tracker
{
    public abstract class MachineBase
    {
        public string machineType;
        public string machineAuthor;
        public int machineVersion;
        public string machineName;

        public bool isExactMatch;
        public string matchErrorString;

        public MachineDefinition machineDef;

        public MachineBase(string type, string author, int version, string name)
        {
            machineType = type;
            machineAuthor = author; 
            machineVersion = version; 
            machineName = name;
            isExactMatch = true;
            matchErrorString = null;
        }

        public override string ToString()
        {
            return ToString(true);
        }

        //Tells you what instance data is in use, or what version the machine is
        public string ToString(bool instData)
        {
            // Creates an empty definition when none is set, so the version form can read
            // machineCRC without a null check.
            if (machineDef == null) machineDef = new MachineDefinition();
            // With name "Lead", author "A", type "Synth" and version 2, the instance form gives
            // "Lead (A Synth v2)" and the version form gives "Synth by A (Version: 2 [hash] )".
            if (instData)
            {
                return machineName + " (" + machineAuthor + " " + machineType + " v" + machineVersion + ")";
            }
            else
            {
                return machineType + " by " + machineAuthor + " (Version: " + machineVersion + " ["+machineDef.machineCRC+"] )";
            }
        }

        public abstract string toShortString();
    }
}
