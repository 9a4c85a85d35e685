/*
 * Wraps a loaded Buzz machine so that it works as a tracker machine with one input and one output.
 * The constructor turns the Buzz global and track parameter descriptions into tracker parameters.
 * endTickImpl pushes global parameter changes into the Buzz machine and then ticks it.
 * endProductionImpl renders the input in fixed-size blocks and passes each block through the
 * machine's Work call. BuzzWrapperMachineDefinition loads the machine file, attaches one shared
 * CMasterInfo and hands the interface to the wrapper.
 */
using System;
using System.Collections;
using BuzzLoader;

namespace Wavelet_Tracker
{
	public class BuzzWrapperMachine : MachineParameterisedBase
	{
		private const int version = 1;

		/// <summary>
		/// Length in time units of one 256-sample block, used both to step buzzPlayTime and to
		/// stamp the output events.
		/// </summary>
		private const long ticksPerBuffer = 5804988L;

		private CMachineInterface iFace;
		/// <summary>
		/// Start time of the next block to render. It lags the tracker's playTime and is reset by
		/// endSeekImpl.
		/// </summary>
		private long buzzPlayTime;
		private RendererHelper helper = new RendererHelper();
		private WorkBuffer buffer = new WorkBuffer(256);
		private float[] samples = new float[256];
		private CMachineParameter[] machGlobalParams;
		private CMachineParameter[] machTrackParams;

		public BuzzWrapperMachine(CMachineInterface buzzMachine, string typeName, string author): base(typeName, author, version, "")
		{
			iFace = buzzMachine;
			helper.initialise(44100);
			helper.disposeEvents = false;
			// endSetupParametersImpl returns at once while iFace is unset, so it is called here,
			// after the assignment.
			endSetupParametersImpl();
		}

		public override void endSetupInputOutputImpl()
		{
			outputs = new MachineConnection[1];
			outputs[0] = new MachineConnection("Output");
			inputs = new MachineConnection[1];
			inputs[0] = new MachineConnection("Input");
		}

		public override void endSetupParametersImpl()
		{
			if(this.iFace == null) return;
			// Global parameters fill the first slots and track parameters follow them, in Buzz
			// order.
			parameters = new MachineParameter[this.iFace.MachineInfo.numGlobalParameters + this.iFace.MachineInfo.numTrackParameters];
			machGlobalParams = CMachineInfoUtil.GlobalParameters(this.iFace.MachineInfo);
			int paramIndex = 0;

			for (int i = 0; i < this.iFace.MachineInfo.numGlobalParameters; i++)
			{
				CMachineParameter mp = machGlobalParams[i];
				if (mp.Type == CMPType.Switch || mp.Type == CMPType.Byte)
				{
					// Switch and Byte parameters become discrete values, with group argument 0 for
					// global and 1 for track. buzzParam keeps the Buzz index for writing values
					// back in endTickImpl.
					MachineParameterDiscrete param = new MachineParameterDiscrete(mp.Name, 0,(int)mp.DefValue,(int)mp.MaxValue);                                                
					param.buzzParam = i;
					parameters[paramIndex] = param;
				}
				else if (mp.Type == CMPType.Word)
				{
					// Word parameters are stored as a fraction of MaxValue. buzzMax lets
					// endTickImpl scale the fraction back to a Buzz value.
					MachineParameterContinuous param = new MachineParameterContinuous(mp.Name,0,mp.DefValue/mp.MaxValue);     
					param.buzzParam = i;
					param.buzzMax = mp.MaxValue;
					parameters[paramIndex] = param;
				}
				// The index advances for every parameter, so a parameter of any other type leaves
				// its slot unset.
				paramIndex = paramIndex + 1;
			}
			machTrackParams = CMachineInfoUtil.TrackParameters(this.iFace.MachineInfo);
			for (int i = 0; i < this.iFace.MachineInfo.numTrackParameters; i++)
			{
				CMachineParameter mp = machTrackParams[i];
				if (mp.Type == CMPType.Switch || mp.Type == CMPType.Byte)
				{
					MachineParameterDiscrete param = new MachineParameterDiscrete(mp.Name,1,(int)mp.DefValue,(int)mp.MaxValue);
					param.buzzParam = i;
					parameters[paramIndex] = param;
				}
				else if(mp.Type == CMPType.Word)
				{
					MachineParameterContinuous param = new MachineParameterContinuous(mp.Name,1,mp.DefValue / mp.MaxValue);
					param.buzzParam = i;
					param.buzzMax = mp.MaxValue;
					parameters[paramIndex] = param;
				}
				paramIndex = paramIndex + 1;
			}		
		}

		protected override void endProductionImpl(long interval)
		{
			// Renders whole blocks until the gap to the end of this interval is no longer above
			// one block. For example, with buzzPlayTime 0 and playTime+interval 12,000,000, blocks
			// start at 0 and 5,804,988, and then the remaining 390,024 is too small for another.
			while(this.playTime + interval - this.buzzPlayTime > ticksPerBuffer)
			{
				buffer.timeStamp = this.buzzPlayTime;
				helper.doRendering(buffer, this.inputs[0].buffer, ticksPerBuffer);
				// Only channel 0 of the work buffer is copied, so the machine receives mono
				// samples.
				for(int i=0; i<256; i++)
				{
					samples[i] = buffer.buffer[0,i];
				}
				this.iFace.Work(samples, WorkModes.WM_READWRITE);
				this.outputs[0].buffer.addEvent(new PCMEvent(this.buzzPlayTime, this.buzzPlayTime + ticksPerBuffer, samples));
				this.buzzPlayTime = this.buzzPlayTime + ticksPerBuffer;
			}
		}

		protected override void endSeekImpl(long seekTime)
		{
			this.buzzPlayTime = seekTime;
		}

		public override void endTickImpl(ArrayList parameterChanges)
		{
			if(parameterChanges.Count == 0) return;
			foreach (MachineParameterChange mpc in parameterChanges)
			{
				// Only changes to global parameters are written to the machine. Discrete values
				// are truncated to a byte.
				if(mpc.parameter.parameterType == ParameterType.Discrete)
				{
					if(mpc.parameter.parameterGroup == ParameterGroup.Global) {this.iFace.GlobalParameters[mpc.parameter.buzzParam] = (byte)mpc.newValue;}
				}
				if(mpc.parameter.parameterType == ParameterType.Continuous)
				{
					if(mpc.parameter.parameterGroup == ParameterGroup.Global) 
					{
						// The fraction is scaled by buzzMax, so 0.5 with buzzMax 1000 gives 500.
						// Any exception from the assignment is discarded.
						try {this.iFace.GlobalParameters[mpc.parameter.buzzParam] = (ushort)((double)mpc.newValue * mpc.parameter.buzzMax);}
						catch(Exception) {};
					}
				}
			}
            this.iFace.Tick();
		}
	}

	internal class BuzzWrapperMachineDefinition : MachineDefinition
	{
		/// <summary>
		/// Static, so it is created by the first definition and shared by every machine that any
		/// definition creates afterwards.
		/// </summary>
		private static CMasterInfo masterInfo = null;

		public BuzzWrapperMachineDefinition(string buzzFile)
		{
			if((masterInfo == null))
			{
				masterInfo = new CMasterInfo();
				masterInfo.BeatsPerMin = 120;
				masterInfo.TicksPerBeat = 8;
				masterInfo.SamplesPerSec = 44100;
				masterInfo.SamplesPerTick = 2756;
				masterInfo.TicksPerSec = 16.001451f;
			}
			machineFilename = buzzFile;
		}

		public override MachineBase getMachine()
		{
			// Each call loads a fresh instance from the file. MasterInfo is set before Init, which
			// receives no saved data.
			CMachineInterface iFace = new CMachineInterface();
			iFace.Load(machineFilename);
			iFace.MasterInfo = masterInfo;
			iFace.Init((IMachineDataInput)null);

			return new BuzzWrapperMachine(iFace, machineType, machineAuthor);
		}
	}
}
