using System;
using System.Collections;

namespace Wavelet_Tracker
{
	////////////////////////////////////////////////////////////////
	// This class defines the interface that we should expect
	// from any and all tuning classes.
	////////////////////////////////////////////////////////////////
	//
	// ScaleDefinition
	//
	//This class is constructed by concrete subclasses, which then
	//call the base constructor and register themselves as a
	//tuning.
	//
	//Further, this class provides static access to the various
	//available tuning systems.
	//
	// 1.0: Wavelet-oriented concept. The idea is that a concrete subclass
	// is a set of methods of converting a note number *and* a fine-tune
	// value into an absolute frequency. These classes are treated as
	// functions.
	//
	// Because we need access to the registered scales in a static
	// context, they have to be static.
	//
	public abstract class ScaleDefinition
	{
		//hardcoded public constants
		public const double A0plus0=3.43750; //3.43750

		//our scale's familiar name
		public string scaleName;

		//descriptive variables
		public double octaveInterval;
		public int notesPerOctave;
		public double startOffset;
		protected int numOctaves;

		//notes to keys mapping
		public string[] keyMapping;
		public int[] keyMapOffsets;
		public string[] noteNames;
		
		//count the octaves below 22kHz and register this scale
		public ScaleDefinition(string name,double interval,int numNotes,double start)
		{
			scaleName=name;
			octaveInterval=interval;
			notesPerOctave=numNotes;
			startOffset=start;
			
			// Interval must be above 1, or the loop never ends. Semitone scale (interval 2):
			// 6.875, 13.75, … 28160 gives 13 octaves, so the max note is 156.
			numOctaves=1;
			double nextFreq=A0plus0*octaveInterval;
			
			while(nextFreq<22000)
			{
				nextFreq*=octaveInterval;
				numOctaves++;
			}
			
			// Runs before the subclass body, so noteNames and the key maps are still unset here.
			// Every instance is added, and lookups use the first one with a matching name.
			registeredDefs.Add(this);
			Logger.write("Registered Scale: "+name,"Scales");
		}
		
		//scaleName - title of scale
		//noteNum   - note num, from Note.cs
		//fineTune  - fine tune offset upwards (pos) or downwards (neg)
		//
		public static double getNotePitch(string scaleName,int noteNum,int fineTune)
		{
			// -1313.13 is the error result for every failed lookup.
			if(noteNum<1) return -1313.13;
			if(fineTune<-99||fineTune>99) return -1313.13;
			
			for(int i=0;i<registeredDefs.Count;i++)
			{
				ScaleDefinition sd=(ScaleDefinition)registeredDefs[i];
				if(sd.scaleName.Equals(scaleName))
				{
					//check if we're off the end of this scale
					if(noteNum>sd.getMaxNote()) return -1313.13;
					
					//calculate fine-tune interval
					double noteInterval=Math.Pow(sd.octaveInterval,1.0/sd.notesPerOctave);
					// One scale step is split into 66 fine steps, so ±99 reaches about 1.5 steps.
					// Note 13, fine 0, semitone scale: 3.4375·2 = 6.875.
					double fineInterval=Math.Pow(noteInterval,1.0/66);
					
					//calculate a frequency for this note
					return A0plus0*sd.startOffset*Math.Pow(noteInterval,noteNum-1)*Math.Pow(fineInterval,fineTune);
				}
			}
			return -1313.13;
		}
		
		//get note name for displaying on lists
		public static string getNoteName(string scaleName,int noteNum,int fineTune)
		{
			if(noteNum<1) return "RANGERR";
			if(fineTune<-99||fineTune>99) return "FTERROR";
			
			for(int i=0;i<registeredDefs.Count;i++)
			{
				ScaleDefinition sd=(ScaleDefinition)registeredDefs[i];
				if(sd.scaleName.Equals(scaleName))
				{
					//check if we're off the end of this scale
					if(noteNum>sd.getMaxNote()) return "MAXXXED";
					
					// Semitone note 14, fine -5: octave 1, degree 2, giving "B 01-05".
					int octaveNum=noteNum/sd.notesPerOctave;
					int scaleDeg=noteNum%sd.notesPerOctave;
					string retVal=sd.noteNames[scaleDeg];
					
					//octave num
					if(octaveNum<10)
						retVal+="0"+octaveNum;
					else
						retVal+=octaveNum;
					
					//+/-
					int fineTuneNoSign=fineTune;
					if(fineTune<0)
					{
						retVal+="-";
						fineTuneNoSign=-fineTune;
					}
					else
					{
						retVal+="+";
					}
					
					//fine tune value
					if(fineTuneNoSign<1)
					{
						retVal+="00";
					}
					else if(fineTuneNoSign<10)
					{
						retVal+="0"+fineTuneNoSign;
					}
					else
						retVal+=fineTuneNoSign;
					
					return retVal;
				}
			}
			return ".......";
		}
		
		//get maximum note (note that these are expressed natively
		//as OCTAVE*NOTES_PER_OCTAVE+SCALE_DEGREE
		public int getMaxNote()
		{
			return numOctaves*notesPerOctave;
		}
		
		//store concrete definitions in here
		public static ArrayList registeredDefs=new ArrayList();
	}
}
