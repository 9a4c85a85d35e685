using System;
using System.Collections;

namespace Wavelet_Tracker
{
	//
	// RandomiseEditingTool
	//
	// This tool selects random values for all points between the 
	// selected start and end points. It won't snap them to a 
	// harmonic scale (this would be 'diatonic randomize?!')
	// 
	// Supports any track command selection
	//
	public class RandomiseEditingTool:EditingTool
	{
		//This is how we generate random floats to add to the editable values.
		private Random rand=new Random();
		
		/// <summary>
		/// The tool's only state is the random generator, so every call to run draws fresh values
		/// from it.
		/// </summary>
		public RandomiseEditingTool()
		:base("r")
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
		// WARNING:
		// when dealing with tempo directly, we use an entirely
		// different technique since we're adding and removing 
		// entire 'Index' nodes, which the generic interface 
		// doesn't do.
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
				//for each selected track
				for(int i=selStartX;i<=selEndX;i++)
				{
					// Each column from selStartX to selEndX indexes editTracks directly, so the
					// horizontal selection must lie within the array.
					string target=editTracks[i].trackTarget.parameterName;
					ArrayList indexNodes=null;
					CompositionNode trackRoot=null;

					//Set up some local variables
					if(target.Equals("Tempo TPDB"))
					{
						// Only the two tempo parameters are handled here; the first other column
						// stops the loop, and later columns are left untouched.
						indexNodes=App.shortcuts.getTempoTPDBTrack();
						trackRoot=App.shortcuts.getTempoTPDBTrackRoot();
					}
					else if(target.Equals("Tempo BPDM"))
					{
						indexNodes=App.shortcuts.getTempoBPDMTrack();
						trackRoot=App.shortcuts.getTempoBPDMTrackRoot();
					}
					else
					{
						//if it's not a Tempo track, drop out of the 'editing TARGET is tempo' loop
						break;
					}
					
					//get endpoints and remove everything inbetween
					//only one of these would ever be possible
					CompositionNode startNode=null;
					CompositionNode endNode=null;
					// Rows strictly between the endpoints are removed so the nodes added below
					// take their place; the endpoint rows themselves keep their values.
					foreach(CompositionNode node in indexNodes)
					{
						if(node.getAttribute("Index")!=null)
						{
							int index=(int)node.getAttribute("Index");
							if(index==selStartY)
							{
								startNode=node;
							}
							else if(index==selEndY)
							{
								endNode=node;
							}
							else if(index>selStartY && index<selEndY)
							{
								trackRoot.removeChild(node);
							}
						}
					}

					//extract start and end values
					double startValue=0;
					// If either endpoint row has no node, both defaults stand and the new values
					// fall between 0 and 9999.
					double endValue=9999;
					if(startNode!=null && endNode!=null)
					{
						startValue=(int)startNode.getAttribute(target);
						endValue=(int)endNode.getAttribute(target);
					}
					
					double minVal=0;
					double range=9999;
					// The range is measured from the lower endpoint so it is never negative; start
					// 140 and end 100 give minVal 100 and range 40.
					if(startValue<=endValue)
					{
						minVal=startValue;
						range=endValue-startValue;
					}
					else
					{
						minVal=endValue;
						range=startValue-endValue;
					}
					
					
					//add randomised stuff
					for(int j=selStartY+1;j<selEndY;j++)
					{
						// One node is added for each row strictly between the endpoints; selStartY
						// 4 and selEndY 8 fill rows 5, 6 and 7. Equal or adjacent endpoints add
						// nothing.
						CompositionNode comNode=new CompositionNode("Track Command");
						comNode.setAttribute("Index",j);
						// NextDouble is below 1 and the cast truncates, so 100 to 140 yields 100
						// to 139 and the higher endpoint value is never produced.
						comNode.setAttribute(target,(int)(minVal+(rand.NextDouble()*range)));
						trackRoot.addChild(comNode);
					}
				}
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
							int index=(int)node.getAttribute("Index");
							if(index==selStartY) startNode=node;
							// The two tests are independent, so a one-row selection makes the same
							// node both endpoints.
							if(index==selEndY)   endNode=node;
						}
					}

					//if it's continuous, simple, we just have to
					//generate a bunch of values
					if(editTracks[i].trackTarget.parameterType==ParameterType.Continuous)
					{
						double startValue=0;
						// Continuous values fall between 0 and 0.9999 when an endpoint is missing.
						double endValue=0.9999;
						if(startNode!=null && endNode!=null)
						{
							startValue=(float)startNode.getAttribute("Value");
							endValue=(float)endNode.getAttribute("Value");
						}
						
						double minVal=0;
						double range=0.9999;
						if(startValue<=endValue)
						{
							minVal=startValue;
							range=endValue-startValue;
						}
						else
						{
							minVal=endValue;
							range=startValue-endValue;
						}

						//randomise and add commands
						for(int j=selStartY+1;j<selEndY;j++)
						{
							CompositionNode addMe=new CompositionNode("Command");
							addMe.setAttribute("Parameter",target);
							addMe.setAttribute("Index",j);
							addMe.setAttribute("Value",(float)(minVal+(rand.NextDouble()*range)));
							App.shortcuts.setPatternCommand(editTracks[i].patternDef,editTracks[i].trackRoot,addMe);
						}
					}
					
					//if it's discrete, etc.
					else if(editTracks[i].trackTarget.parameterType==ParameterType.Discrete)
					{
						double startValue=0;
						// Discrete values fall between 0 and 999 when an endpoint is missing; as
						// with tempo, truncation never reaches the higher endpoint.
						double endValue=999;
						if(startNode!=null && endNode!=null)
						{
							startValue=(int)startNode.getAttribute("Value");
							endValue=(int)endNode.getAttribute("Value");
						}
						
						double minVal=0;
						double range=999;
						if(startValue<=endValue)
						{
							minVal=startValue;
							range=endValue-startValue;
						}
						else
						{
							minVal=endValue;
							range=startValue-endValue;
						}
						
						//randomise and add commands
						for(int j=selStartY+1;j<selEndY;j++)
						{
							CompositionNode addMe=new CompositionNode("Command");
							addMe.setAttribute("Parameter",target);
							addMe.setAttribute("Index",j);
							addMe.setAttribute("Value",(int)(minVal+(rand.NextDouble()*range)));
							App.shortcuts.setPatternCommand(editTracks[i].patternDef,editTracks[i].trackRoot,addMe);
						}
					}

					//if it's keyboard and we're just screwing with the 'Note Finetune'
					//here, then just slightly randomise absoloutely the entire thing.
					//random walk would be preferable, but also much more complicated.
					else if(editTracks[i].trackTarget.parameterType==ParameterType.Keyboard)
					{
						//randomise the fine tune of the existing commands
						foreach(CompositionNode node in indexNodes)
						{
							// Keyboard tracks change existing nodes in place, endpoint rows
							// included, and add none. Unlike the loops above, this cast expects
							// every node to carry Index and Note Finetune.
							int nodeIndex=(int)node.getAttribute("Index");
							if(nodeIndex>=selStartY && nodeIndex<=selEndY)
							{
								int ft=(int)node.getAttribute("Note Finetune");
								// The offset lies just inside -10 to 10 and truncates toward zero,
								// giving -9 to 9; the sum is then held within -99 to 99.
								ft+=(int)((rand.NextDouble()*20)-10);
								if(	ft>99)ft=99;
								if(	ft<-99)ft=-99;
								node.setAttribute("Note Finetune",ft);
							}
						}
					}
				}
			}
		}
	}
}
