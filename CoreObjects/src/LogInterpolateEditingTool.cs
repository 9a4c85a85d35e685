using System;
using System.Collections;

namespace Wavelet_Tracker
{
	//
	// LogInterpolateEditingTool
	//
	// This tool achieves 'quasilogarithmic' changes in values 
	// between currently selected endpoints, since we're dealing
	// with ordinal values and not true logarithmic dimensional
	// space, <0, n>, n = 0, 1, 2...
	//
	// It supports continuous and discrete values.
	//
	public class LogInterpolateEditingTool:EditingTool
	{
		public LogInterpolateEditingTool()
		:base("l")
		{
		}
		
		//
		// RUN
		//
		// This function creates a track command sequence which leads to the
		// end points of the currently selected block of data, whatever that
		// happens to be, as determined by ToolDispatch/selectCrectangle via
		// spawn/paintCRectangle
		//
		// Note that it doesn't actually paint the track or the command,
		// since Spawn handles that for us. 
		//
		// Tempo tracks in the Arrangement are left untouched.
		//
		public override void run(int selStartX,int selStartY,
		                         int selEndX  , int selEndY,
		                         EditingTrack[] editTracks)
		{
			//do nothing if we're off the track
			if(editTracks.Length<1) return;
			
			//if we're editing Tempo in Arrangement
			if(editTracks[0].patternDef.name.Equals("Arrangement"))
			{
				//do nothing
			}	
			
			//otherwise, we're editing somewhere else
			else
			{
				//for each selected track
				for(int i=selStartX;i<=selEndX;i++)
				{
					string target=editTracks[i].trackTarget.parameterName;
					ArrayList indexNodes=App.shortcuts.getTrackData(editTracks[i].trackRoot,target);
					
					//get endpoints
					CompositionNode startNode=null;
					CompositionNode endNode=null;
					foreach(CompositionNode node in indexNodes)
					{
						if(node.getAttribute("Index")!=null)
						{
							// When present, Index must be a boxed int; any other type throws
							// InvalidCastException.
							int index=(int)node.getAttribute("Index");
							if(index==selStartY) startNode=node;
							if(index==selEndY)   endNode=node;
						}
					}
					
					//we need two endpoints before we can do anything.
					if(startNode==null || endNode==null)
					{
						// Both the first and last selected rows must already hold commands.
						continue;
					}
					
					//if it's continuous
					if(editTracks[i].trackTarget.parameterType==ParameterType.Continuous)
					{
						//interpolate in Log domain
						float logStart=(float)Math.Log10((float)startNode.getAttribute("Value")+0.00007);
						float logEnd  =(float)Math.Log10((float)endNode.getAttribute("Value")+0.00007);
						// Equal start and end rows give no rows to fill, so this quotient is never
						// used.
						float logSlope=(logEnd-logStart)/(selEndY-selStartY);

						//add new commands
						for(int j=selStartY+1;j<selEndY;j++)
						{
							CompositionNode addMe=startNode.copy();
							addMe.setAttribute("Index",j);
							// The offset is not subtracted back, and every result is scaled by
							// 0.99999. Example: 0 to 1 over two rows puts about 0.0084 in the
							// middle row.
							addMe.setAttribute("Value",((float)Math.Pow(10,logStart+((j-selStartY)*logSlope)))*0.99999f);
							App.shortcuts.setPatternCommand(editTracks[i].patternDef,editTracks[i].trackRoot,addMe);
						}
					}
					
					//if it's discrete
					else if(editTracks[i].trackTarget.parameterType==ParameterType.Discrete)
					{
						//interpolate in Log domain
						double logStart=Math.Log10((int)startNode.getAttribute("Value")+0.7);
						double logEnd  =Math.Log10((int)endNode.getAttribute("Value")+0.7);
						double logSlope=(logEnd-logStart)/(selEndY-selStartY);
						
						//add new commands
						for(int j=selStartY;j<selEndY;j++)
						{
							CompositionNode addMe=startNode.copy();
							addMe.setAttribute("Index",j);
							// The cast truncates toward zero. Example: 0 to 10 over two rows gives
							// 10^0.437 ≈ 2.74 in the middle row, stored as 2.
							addMe.setAttribute("Value",(int)Math.Pow(10,logStart+((j-selStartY)*logSlope)));
							App.shortcuts.setPatternCommand(editTracks[i].patternDef,editTracks[i].trackRoot,addMe);
						}
					}
				}
			}
		}
	}
}
