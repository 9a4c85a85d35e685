using System;
using System.Collections;

namespace Wavelet_Tracker
{
	/// <summary>
	/// Turns an AudioPathReflection into a logical, linear, arrangement
	/// </summary>
	public class ProductionHelper
	{
		/// <summary>
		/// Kept for testForLoopbackRecursive, which scans every wire of the reflection, including
		/// wires already placed.
		/// </summary>
		static AudioPathReflection reflection;

        /// <summary>
        /// Set by findMachineNoForwardConns and read by woAdd in the same pass. Zero means the
        /// chosen machine had no waiting outgoing wires, so its incoming wires are added without a
        /// loop check.
        /// </summary>
        static int numOutgoingOnBestCandidate = 0;
		/// <summary>
		/// Generates a work order from the given reflection.
		/// </summary>
		/// <param name="reflection">The algorithmic graph of machines to work with.</param>
		/// <returns>An array of MachineWrappers, sorted in correct linear order</returns>
		public static MachineWrapper[] generateWorkOrder(AudioPathReflection reflection) {
			// The order is built back to front: each pass puts a machine, then its incoming wires,
			// at the front. For A→B, B goes first as [wireAB, B], then A gives [A, wireAB, B].
			ProductionHelper.reflection = reflection;
			ArrayList machines = reflection.getMachineReflections();
			ArrayList wires = reflection.getMachineConnectors();

			Logger.write("Constructing work order from reflection with "+machines.Count+" machines and "+wires.Count+" wires.", "Work Order Setup");
			Logger.push();
			// clone the work list - we're going to empty one as we go
			ArrayList tMachines = (ArrayList)machines.Clone();
			ArrayList tWires  = (ArrayList)wires.Clone();
			ArrayList tWorkOrder = new ArrayList();

			// iteratively add to work order, starting at the work order end
			int safe = tMachines.Count * 10;
			// Each pass removes one machine, so the cap of ten passes per machine only guards the
			// loop.
			while (tMachines.Count > 0 && safe-- > 0) {
				Logger.write("Starting a pass for work order generation ("+safe+")", "Work Order Setup");
				Logger.push();
				Logger.write("Waiting machines: "+tMachines.Count, "Work Order Setup");
				Logger.write("Waiting wires: "+tWires.Count, "Work Order Setup");
				MachineParameterisedBase backEndMost = findMachineNoForwardConns(tMachines, tWires, tWorkOrder);
				woAdd(backEndMost, tWorkOrder, tWires, tMachines);
				Logger.write("Work order generation pass complete.", "Work Order Setup");
				Logger.pop();
			}

			Logger.write("Doing work order buffer clear pass.", "Work Order Setup");
			Logger.push();
			doBufferClearPass(tWorkOrder);
			Logger.pop();
			Logger.write("Work order buffer clear pass complete.", "Work Order Setup");
			Logger.write("Work order generation complete.", "Work Order Setup");
			Logger.write("Work order follows:", "Work Order Setup");

			for (int i=0; i<tWorkOrder.Count; i++) {
				MachineWrapper mw = (MachineWrapper)tWorkOrder[i];
				Logger.write("Work order position #"+i+" - - - "+mw.machine.toShortString(), "Work Order Setup");
			}
			Logger.pop();

			// cast ArrayList to array of MachineWrappers
			return (MachineWrapper[])(tWorkOrder.ToArray(Type.GetType("Wavelet_Tracker.MachineWrapper")));
		}

        // add all connections to the given machine to the workOrder
        private static void woAdd(MachineParameterisedBase machine, ArrayList tWorkOrder, ArrayList tWires, ArrayList tMachines) {
            // Inserting the machine before its incoming wires leaves each wire ahead of the
            // machine it feeds.
            tWorkOrder.Insert(0, new MachineWrapper(machine, 0));
            tMachines.Remove(machine);
            
            Logger.write("Adding " + machine.toShortString() + " to work order", "woAdd");
            // add all connections with this machine as target...
            for (int i=0; i<tWires.Count; i++) {
                MachineParameterisedBase wire = (MachineParameterisedBase)tWires[i];
                if (wire.toMachine == machine) {
                    // check there are no loopbacks - if there are, we don't want to add this wire until
                    // all loops are closed!
                    bool doAdd = false;
                    // A machine picked while it still had waiting outgoing wires sits in a loop,
                    // so an incoming wire that closes the loop is held back.
                    if (numOutgoingOnBestCandidate > 0) { 
                        doAdd = !testForLoopback(wire);
                    } else doAdd = true;
                
                    if (doAdd) {
                        Logger.write("Adding " + wire.toShortString() + " to work order", "woAdd");
                        MachineWrapper mw = new MachineWrapper(wire, 0);
                        tWorkOrder.Insert(0, mw);
                        tWires.RemoveAt(i);
                        // Stepping back after RemoveAt keeps the next wire from being skipped.
                        i--;
                    }
                    
                }
            }
            
        }

        // returns true if a path leads from the wire's source back to its target
        private static bool testForLoopback(MachineParameterisedBase wire) {
            MachinePlaybackBase target = wire.toMachine;
            Logger.write("Testing for loopback starting at "+target.ToString(), "woAdd");
            return testForLoopbackRecursive(wire, target, new ArrayList());
        }

        // recursive loopback checker
        private static bool testForLoopbackRecursive(MachineParameterisedBase currentWire, MachinePlaybackBase targetMachine, ArrayList visited) {
            // Walks incoming wires backwards from the wire's source. With wires A→B and B→A,
            // testing B→A reaches A through A→B and returns true. visited stops cycles that never
            // reach the target.
            MachinePlaybackBase checkMachine = currentWire.fromMachine;
            if (checkMachine == targetMachine) return true;
            if (visited.Contains(checkMachine)) return false;
            visited.Add(checkMachine);
            Logger.write("Testing for loopback at "+checkMachine.ToString(), "woAdd");
            // for each of this machine's input wires, check their source
            ArrayList wires = reflection.getMachineConnectors();
            for (int j=0; j<wires.Count; j++) {
                MachineParameterisedBase wire = (MachineParameterisedBase)wires[j];
                if (wire.toMachine == checkMachine && testForLoopbackRecursive(wire, targetMachine, visited)) return true;
            }
            return false;
        }
        

		// find the backEndMost machine (has the fewest outgoing connections among waiting wires)
		private static MachineParameterisedBase findMachineNoForwardConns(ArrayList machines, ArrayList tWires, ArrayList tWorkOrder) {
			// clone the wire list just for safety
			ArrayList wires = (ArrayList)tWires.Clone();
			// A machine with 99 or more waiting outgoing wires is never chosen here.
			int minOutgoing = 99;
			ArrayList minMachines = new ArrayList();
			// find a machine with lowest number forward connections
            for (int i=0; i<machines.Count; i++) {
				MachineParameterisedBase m = (MachineParameterisedBase)machines[i];
				int numOutgoing = 0;
				for (int j=0; j<wires.Count; j++) {
					MachineParameterisedBase c = (MachineParameterisedBase)wires[j];
					if (c.fromMachine == m) numOutgoing++;
				}
				if (numOutgoing < minOutgoing) {
					// reset the arraylist
					minMachines = new ArrayList();
					minMachines.Add(m);
					minOutgoing = numOutgoing;
				} else if (numOutgoing == minOutgoing) {
					minMachines.Add(m);
				}
			}

			int latestWirePos = -1;
			// machines is never empty here because the caller loops only while machines remain.
			MachineParameterisedBase bestCandidate = (MachineParameterisedBase)minMachines[0];

			// of possible forward-connection-less candidates, find one whose wire sits latest in tWorkOrder
			// (if there are none, just pick the first one)
			for (int i=0; i<minMachines.Count; i++) {
				MachineParameterisedBase candidate = (MachineParameterisedBase)minMachines[i];
				for (int j=tWorkOrder.Count-1; j>=0; j--) {
					MachineWrapper thisWrapper = (MachineWrapper)tWorkOrder[j];
					if (thisWrapper.machine.isWire) {
						MachineParameterisedBase wire = thisWrapper.machine;
						if (wire.fromMachine == candidate) {
							if (j > latestWirePos) {
								latestWirePos = j;
								bestCandidate = candidate;
							}
						}
					}
				}

			}

            numOutgoingOnBestCandidate = minOutgoing;

			return bestCandidate;
		}

		/// <summary>
		/// This fairly disgusting method steps through each machine in order, examininig the outputs
		/// of that machine (in order from first to last, top to bottom) and finding out which of those
		/// outputs' audio is handled by the last matching wire in the work order. When that wire is found, we
		/// clear its output buffer after processing it. In short - this method ensures clean buffers
		/// using the least number of clear operations.
		/// </summary>
		/// <param name="tWorkOrder">Work order being processed.</param>
		private static void doBufferClearPass(ArrayList tWorkOrder) {
			// For each output of a non-wire machine, the last later wire reading that same buffer
			// clears it after running. Without one, the machine clears the output itself, except
			// the master. Only machines' lists are reset here.
			for (int i=0; i<tWorkOrder.Count; i++) {
				MachineWrapper mw = (MachineWrapper)tWorkOrder[i];
				if (!mw.machine.isWire) {
					mw.machine.cleanOwnBuffers.Clear();
					// examine each output
					MachineConnection[] outs = mw.machine.outputs;
					for (int j=0; j<outs.Length; j++) {
						MachineConnection cc = outs[j];
						Logger.write("Examining output "+cc.name+" on "+mw.machine.machineName, "Work Order Setup");
						Logger.push();
						// find matching wire (later in the work order)
						MachineWrapper clearingWire = null;

						// The scan runs to the end without breaking, so the last match wins.
						for (int k=i+1; k<tWorkOrder.Count; k++) {
							MachineWrapper mw2 = (MachineWrapper)tWorkOrder[k];
							if (mw2.machine.isWire) {
								MachineParameterisedBase wire = mw2.machine;
								Logger.write("Examining "+wire.toShortString()+" - "+wire.outputs[0].name, "Work Order Setup");
								// A match needs both the same source machine and the very same
								// buffer object.
								if (wire.fromMachine == mw.machine && wire.outputs[0].buffer == cc.buffer) {
									Logger.write(wire.outputs[0].name+" on "+wire.toShortString()+" matches "+cc.name+" on "+mw.machine.toShortString(), "Work Order Setup");
									clearingWire = mw2;
								}
							}
						}

						if (clearingWire != null) {
							clearingWire.machine.cleanOwnBuffers.Add(clearingWire.machine.outputs[0]);
						} else {
							if (!mw.machine.isMaster) {
                                Console.WriteLine("uncleaned output buffer on "+mw.machine.machineName+" : "+cc.name);
								mw.machine.cleanOwnBuffers.Add(cc);
							}
						}
                        
						Logger.pop();
						if (clearingWire != null)
							Logger.write("Clearing wire is "+clearingWire.machine, "Work Order Setup");
						else
							Logger.write("Clearing wire is not set.", "Work Order Setup");
					}
				}
			}
		}
	}
}
