/*
 * Defines a twelve-note scale whose octave doubles the frequency, with a start offset of 1.0;
 * constructing it registers the scale with ScaleDefinition so lookups by name can find it.
 */
namespace Wavelet_Tracker
{
	public class SemitoneScaleDefinition:ScaleDefinition
	{
		public SemitoneScaleDefinition()
		:base("Semitone Scale",2,12,1.0)
		{
			noteNames=new string[]{"A ","A#","B ","C ","C#","D ","D#","E ","F ","F#","G ","G#"};

			keyMapping   =new string[]{"z","s","x","d","c","v","g","b","h","n","j","m","comma","l","period",
			                           "semicolon","slash",
			                           "q","Key_2","w","Key_3","e","r","Key_5","t","Key_6","y","Key_7",
			                           "u","i","Key_9","o","Key_0","p"};

			// Paired by position with keyMapping: the first 17 keys, through slash, take 3, and
			// the 17 from q onward take -2.
			keyMapOffsets=new int[]{3,3,3,3,3,3,3,3,3,3,3,3,3,3,3,3,3,-2,-2,-2,-2,-2,
			                        -2,-2,-2,-2,-2,-2,-2,-2,-2,-2,-2,-2};
		}
	}
}
