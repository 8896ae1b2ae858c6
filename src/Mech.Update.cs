/*
 * Runs one frame of a mech's simulation and local input, and rebuilds a mech after its
 * destruction. Update checks the engine, life support, overheat time, legs and eject input to
 * decide whether the mech is Destroyed. In the Destroyed state a networked local player calls
 * Respawn once respawnTimer reaches zero. Respawn picks a spawn point, sends packets over
 * netBench, and leaves a RespawnGhost whose StartCommands delegate builds the new Mech after this
 * one is removed by Del. Zellbrigen sets targetClaimed each frame the mech is not destroyed, using
 * the threat tables that the mechs share.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Networking;
public partial class Mech : MonoBehaviour
{
	public void Respawn()
	{
		// Read once at entry, before DestroyHUD, and used both to choose the branch and inside the
		// ghost delegate, which is only built in that branch.
		bool fromLocal = this.networkedLocalPlayer;
		this.DestroyHUD();
		if (fromLocal)
		{
			NetBenchPacket p = this.unit.Network_TriggerPacket(NetWrapper.DataType.ClearMech, -2);
			this.netBench.SendReliableFile(p, 1);
			Vector3 savedPosition = this.mNode.transform.position;
			Quaternion savedRotation = base.transform.rotation;
			bool useRandom = true;
			bool touchFree = false;
			// Nearest valid op point wins: it must belong to an allied team, be selectable, be
			// uncontested or fully deployed, and have no enemy mech within 120 units. With no op
			// points at all, a random node is used at spawn time instead.
			if (this.reader.opPointNodes.Count > 0)
			{
				useRandom = false;
				float selectedDistance = float.PositiveInfinity;
				foreach (OpPointNode node in this.reader.opPointNodes)
				{
					IFF nodeIff;
					if (IFF.teams.TryGetValue(node.localAsset.iff, out nodeIff) && node.localAsset.selectable && nodeIff.IsAllied(this.iff))
					{
						// A contested point counts only when deployProgress is exactly 1; any
						// partial progress excludes it.
						if (!node.localAsset.contested || (node.localAsset.contested && node.localAsset.deployProgress == 1f))
						{
							bool isFree = true;
							using (List<Mech>.Enumerator mechEnumerator = this.reader.mechs.GetEnumerator())
							{
								while (mechEnumerator.MoveNext())
								{
									Mech m = mechEnumerator.Current;
									// One enemy mech within 120 units of the node, measured from
									// its mNode, is enough to reject that node. The mech itself is
									// skipped.
									if (m != this && m.iff.IsEnemy(this.iff) && Vector3.Distance(m.mNode.transform.position, node.transform.position) < 120f)
									{
										isFree = false;
										break;
									}
								}
							}
							if (isFree)
							{
								// Distance is measured from this mech's current position, so the
								// free point nearest to where it died is kept. touchFree records
								// that at least one node passed.
								float dist = Vector3.Distance(node.transform.position, base.transform.position);
								if (dist < selectedDistance)
								{
									savedPosition = node.transform.position;
									savedRotation = Quaternion.Euler(0f, node.localAsset.angle, 0f);
									selectedDistance = dist;
									touchFree = true;
								}
							}
						}
					}
				}
			}
			else
			{
				touchFree = true;
			}
			if (touchFree)
			{
				// The new mech is not built here: the ghost object runs StartCommands later, after
				// Del(false) at the end of Respawn. The values it needs are captured into locals
				// now.
				GameObject newGO = new GameObject("Respawn ghost");
				RespawnGhost ghost = newGO.AddComponent<RespawnGhost>();
				bool remAIorOnlinePlayer = this.remoteAIorOnlinePlayer;
				IFF newIFF = this.iff;
				UnitEntity.ControlMode cMode = this.controlMode;
				ghost.StartCommands = delegate
				{
					// If the UI has left the InGame stage by the time the ghost runs, nothing is
					// spawned.
					if (this.ui.stage == MainUI.Stage.InGame)
					{
						GameObject newSpawn = new GameObject("Mech");
						newSpawn.transform.position = savedPosition;
						newSpawn.transform.rotation = savedRotation;
						if (useRandom)
						{
							this.reader.MoveToRandomNode(newSpawn, newIFF, true);
						}
						NetBenchClient nbClient = null;
						if (remAIorOnlinePlayer)
						{
							nbClient = this.myNetworkController.myClientData;
						}
						Mech mech = newSpawn.AddComponent<Mech>();
						if (fromLocal)
						{
							// Main.nextVariant is cast to VariantMini and fully repaired before
							// use. The chassis on the next line is read from that variant, so the
							// variant must be assigned first.
							VariantMini vm = (VariantMini)Main.nextVariant;
							vm.FullRepair();
							mech.variant = vm;
						}
						mech.chassis = mech.variant.chassis;
						mech.iff = newIFF;
						mech.controlMode = cMode;
						if (nbClient != null)
						{
							// Copies the client data taken from the old mech's network controller,
							// but only for remote-AI or online-player mechs.
							mech.myNetworkController.myClientData = nbClient;
						}
						// SetUp runs only after variant, chassis, iff, control mode and client
						// data are set, since those are assigned beforehand.
						mech.SetUp();
						// Coin flip gives the new mech an extra camera yaw of +90 or -90 degrees.
						if (Random.Range(0, 2) == 0)
						{
							mech.extraCameraRotation = Quaternion.Euler(0f, 90f, 0f);
						}
						else
						{
							mech.extraCameraRotation = Quaternion.Euler(0f, -90f, 0f);
						}
						mech.RespawnOnRemote(-2, true);
					}
				};
			}
			else
			{
				// Every op point was rejected, so the team is reported as defeated and no ghost is
				// created.
				this.reader.netBenchWrapper.SendTeamDefeat(this.iff);
			}
		}
		// Runs on every path, whether or not a respawn was queued.
		this.Del(false);
	}
	/// <summary>
	/// Forwards to netBench. When no destiny is given, it is 1, the value used by the calls in this
	/// file.
	/// </summary>
	internal NetworkError SendReliableFile(NetBenchPacket p, int destiny= 1)
	{
		return this.netBench.SendReliableFile(p, destiny);
	}
	private void NeutralizeNetState()
	{
		// Leaves the mech with no control mode and no raw network controller.
		this.controlMode = UnitEntity.ControlMode.Empty;
		this.myNetworkControllerRaw = null;
	}
	private void Update()
	{
		// Reset each frame to full turn rate. The stick handling further down may lower it for a
		// player mech.
		if (this.isLocalOrPlayer)
		{
			this.mNode.turningSpeedStick = 1f;
		}
		if (this.state != Mech.State.Destroyed)
		{
			// A missing engine or life support counts the same as a non-functional one: either one
			// destroys the mech.
			if (this.variant.engine != null)
			{
				if (!this.variant.engine.functional)
				{
					this.state = Mech.State.Destroyed;
				}
			}
			else
			{
				this.state = Mech.State.Destroyed;
			}
			if (this.variant.lifeSupport != null)
			{
				if (!this.variant.lifeSupport.functional)
				{
					this.state = Mech.State.Destroyed;
				}
			}
			else
			{
				this.state = Mech.State.Destroyed;
			}
			if (!this.mNode.airborne)
			{
				if (this.state == Mech.State.Normal)
				{
					// leftLegOK and rightLegOK are recomputed later in this method, so this check
					// sees the values from the previous frame.
					if (!this.leftLegOK && !this.rightLegOK)
					{
						this.myAnimator.state = CustomAnimator.State.FallenForward;
					}
				}
			}
			if (!this.remoteAIorOnlinePlayer)
			{
				// Overheat time rises 1 per second while at the highest heat level and falls 1 per
				// second otherwise. A powered mech dies after more than 3 s, an unpowered one
				// after more than 6 s. For example, 3.2 s at peak heat while powered destroys it.
				if (this.heatLevelHighest)
				{
					this.timeOverheated += Time.deltaTime;
				}
				else
				{
					this.timeOverheated = Mathf.MoveTowards(this.timeOverheated, 0f, Time.deltaTime);
				}
				if (this.power)
				{
					if (this.timeOverheated > 3f)
					{
						this.state = Mech.State.Destroyed;
					}
				}
				else if (this.timeOverheated > 6f)
				{
					this.state = Mech.State.Destroyed;
				}
				if (!this.sensors && this.target != null)
				{
					this.target = null;
				}
			}
			// Turning the override on also clears any pending forced shutdown and its timer.
			if (this.power && this.InputNeedButtonDown("Heat override"))
			{
				this.shutdownOverride = !this.shutdownOverride;
				if (this.shutdownOverride)
				{
					this.forcedShutdownTimer = 0f;
					this.forcedShutdown = false;
				}
			}
			if (this.InputNeedButtonDown("Flush coolant"))
			{
				if (this.coolantPod != null)
				{
					if (this.heat > 0f)
					{
						if (this.networkedLocalPlayer)
						{
							NetBenchPacket p = this.unit.Network_TriggerPacket(NetWrapper.DataType.FlushCoolant, -2);
							this.netBench.SendReliableFile(p, 1);
						}
						// Each flush removes heatsinkNumber times Main.heatMultiplier of heat and
						// increments the pod's customInt1. It only applies while heat is above
						// zero, and the packet goes out only for a networked local player.
						this.heat -= this.heatsinkNumber * Main.heatMultiplier;
						this.Sound_Flush();
						this.coolantPod.customInt1++;
					}
				}
				else if (this.controlMode == UnitEntity.ControlMode.Player)
				{
					HDock.AddEntry("Coolant pod missing or depleted.", 0f);
				}
			}
			if (this.controlMode == UnitEntity.ControlMode.Player)
			{
				// Holding Zoom opens the reticle and cancels a lock. The Zoom lock key toggles the
				// lock, and while locked the reticle stays open after Zoom is released.
				if (this.InputNeedButton("Zoom"))
				{
					if (this.retZoom.lockedMode)
					{
						this.retZoom.lockedMode = false;
					}
					this.retZoom.mode = ReticleZoom.Mode.Open;
				}
				else if (!this.retZoom.lockedMode)
				{
					this.retZoom.mode = ReticleZoom.Mode.Closed;
				}
				if (this.InputNeedButtonDown("Zoom lock"))
				{
					this.retZoom.lockedMode = !this.retZoom.lockedMode;
				}
				if (this.retZoom.lockedMode)
				{
					this.retZoom.mode = ReticleZoom.Mode.Open;
				}
			}
			this.Zellbrigen();
		}
		else
		{
			// A destroyed mech always closes the zoom and drops its target.
			if (this.reticleZoomed)
			{
				if (this.retZoom.lockedMode)
				{
					this.retZoom.lockedMode = false;
				}
				this.retZoom.mode = ReticleZoom.Mode.Closed;
			}
			if (this.networkedLocalPlayer)
			{
				if (this.controlMode == UnitEntity.ControlMode.Player)
				{
					if (this.ui.stage == MainUI.Stage.InGame)
					{
						if (this.respawnTimer <= 0f)
						{
							// The return skips the rest of this frame, because Respawn ends with
							// Del on this mech.
							this.Respawn();
							return;
						}
					}
				}
			}
			this.target = null;
		}
		// A blown-off leg counts as zero actuators. A leg is OK only with more than 2 working
		// actuators, so 3 or more.
		if (!this.variant.legLblownOff)
		{
			this.leftLegActuators = this.variant.WorkingLegActuators(Critical.MechPart.LegL);
		}
		else
		{
			this.leftLegActuators = 0;
		}
		if (!this.variant.legRblownOff)
		{
			this.rightLegActuators = this.variant.WorkingLegActuators(Critical.MechPart.LegR);
		}
		else
		{
			this.rightLegActuators = 0;
		}
		this.leftLegOK = (this.leftLegActuators > 2);
		this.rightLegOK = (this.rightLegActuators > 2);
		this.UpdateEngineSpeed();
		this.engineSound.volume = this.mNode.absoluteSpeedNormalized * this.reader.soundVolume;
		// Heat-sink power, heat-sink count and jump-jet count are rebuilt from scratch each frame
		// from functional criticals. A destroyed critical therefore drops out on the next frame.
		this._heatsinkPower = 0f;
		this._heatsinkNumber = 0;
		this.maxjumpjets = 0;
		foreach (Critical crit in this.criticals)
		{
			if (crit.functional)
			{
				CriticalBlueprint.SpecificType specificType = crit.blueprint.specificType;
				if (specificType != CriticalBlueprint.SpecificType.JumpJet)
				{
					if (specificType == CriticalBlueprint.SpecificType.HeatSink)
					{
						this._heatsinkPower += crit.blueprint.coolingValue;
						this._heatsinkNumber++;
					}
				}
				else
				{
					this.maxjumpjets++;
				}
			}
		}
		if (!this.mNode.airborne)
		{
			// On the ground, fuel moves toward one unit per working jet. Excess drains at 4 per
			// second; a shortfall refills at 0.5 per second. For example, 3 jets with 1 fuel reach
			// full in 4 s.
			if (this.maxjumpjets < this.jumpjetFuel)
			{
				this.jumpjetFuel = Mathf.MoveTowards(this.jumpjetFuel, this.maxjumpjets, Time.deltaTime * 4f);
			}
			else
			{
				this.jumpjetFuel = Mathf.MoveTowards(this.jumpjetFuel, this.maxjumpjets, Time.deltaTime * 0.5f);
			}
		}
		// A forced shutdown cuts power once the timer has climbed, at 1 per second, to 3. The
		// override freezes the timer without resetting it.
		if (this.forcedShutdown && !this.shutdownOverride)
		{
			this.forcedShutdownTimer = Mathf.MoveTowards(this.forcedShutdownTimer, 3f, Time.deltaTime);
			if (this.forcedShutdownTimer >= 3f)
			{
				this.power = false;
			}
		}
		this.AnimUpdate();
		this.AI();
		if (this.controlMode == UnitEntity.ControlMode.Player)
		{
			if (this.state == Mech.State.Normal)
			{
				// A non-null path means FollowPath drives the movement, and throttle and turn
				// input are ignored.
				if (this.path == null)
				{
					bool throttleHeld = false;
					float throttle = this.InputNeedThrottle();
					float spFwd = 0f;
					float spBwd = 0f;
					if (throttle > 0f && this.state == Mech.State.Normal)
					{
						if (this.power)
						{
							this.mNode.speedTarget = 0f;
							spFwd = this.mNode.topForwardSpeed;
							this.mNode.constantThrottle = false;
							throttleHeld = true;
							this.net_fwdNeed = true;
						}
					}
					if (throttle < 0f && this.state == Mech.State.Normal)
					{
						if (this.power)
						{
							this.mNode.speedTarget = 0f;
							spBwd = this.mNode.topBackwardSpeed;
							this.mNode.constantThrottle = false;
							throttleHeld = true;
							this.net_bwdNeed = true;
						}
					}
					// With the axis released, the network flags clear. speedTarget drops to zero
					// unless a constant throttle was set by the slider or the step keys.
					if (throttle == 0f)
					{
						this.net_bwdNeed = false;
						this.net_fwdNeed = this.net_bwdNeed;
						if (!this.mNode.constantThrottle)
						{
							this.mNode.speedTarget = 0f;
						}
					}
					if (!throttleHeld)
					{
						if (this.state == Mech.State.Normal)
						{
							if (this.power)
							{
								// Step keys set tenths of top forward speed: Throttle 2 gives 1/10
								// and Throttle 9 gives 8/10. For example, with a top speed of 60
								// the step is 6, and Throttle 5 gives 24.
								float jumpStepThrottle = this.mNode.topForwardSpeed / 10f;
								bool madeChange = false;
								// The slider value is negated: a positive result sets a forward
								// fraction, a negative one a backward fraction. For example, a
								// slider reading of -0.5 gives half of top forward speed.
								float stick_sliderP = -Main.inputAxes.throttleSliderP;
								if (stick_sliderP != 0f)
								{
									spFwd = Mathf.Clamp01(stick_sliderP) * this.mNode.topForwardSpeed;
									spBwd = -Mathf.Clamp(stick_sliderP, float.NegativeInfinity, 0f) * this.mNode.topBackwardSpeed;
									madeChange = true;
								}
								else
								{
									// When the slider has just returned to zero, throttle is
									// stopped once; after that the step keys take over.
									if (this.oldThrottleStick != stick_sliderP)
									{
										spFwd = 0f;
										spBwd = 0f;
										madeChange = true;
									}
									if (this.InputNeedButtonDown("Throttle stop"))
									{
										spFwd = 0f;
										spBwd = 0f;
										madeChange = true;
									}
									else if (this.InputNeedButtonDown("Throttle 2"))
									{
										spFwd = jumpStepThrottle;
										spBwd = 0f;
										madeChange = true;
									}
									else if (this.InputNeedButtonDown("Throttle 3"))
									{
										spFwd = jumpStepThrottle * 2f;
										spBwd = 0f;
										madeChange = true;
									}
									else if (this.InputNeedButtonDown("Throttle 4"))
									{
										spFwd = jumpStepThrottle * 3f;
										spBwd = 0f;
										madeChange = true;
									}
									else if (this.InputNeedButtonDown("Throttle 5"))
									{
										spFwd = jumpStepThrottle * 4f;
										spBwd = 0f;
										madeChange = true;
									}
									else if (this.InputNeedButtonDown("Throttle 6"))
									{
										spFwd = jumpStepThrottle * 5f;
										spBwd = 0f;
										madeChange = true;
									}
									else if (this.InputNeedButtonDown("Throttle 7"))
									{
										spFwd = jumpStepThrottle * 6f;
										spBwd = 0f;
										madeChange = true;
									}
									else if (this.InputNeedButtonDown("Throttle 8"))
									{
										spFwd = jumpStepThrottle * 7f;
										spBwd = 0f;
										madeChange = true;
									}
									else if (this.InputNeedButtonDown("Throttle 9"))
									{
										spFwd = jumpStepThrottle * 8f;
										spBwd = 0f;
										madeChange = true;
									}
									else if (this.InputNeedButtonDown("Throttle max"))
									{
										spFwd = this.mNode.topForwardSpeed;
										spBwd = 0f;
										madeChange = true;
									}
									else if (this.InputNeedButtonDown("Throttle reverse"))
									{
										// Reverse mirrors the current target: a forward fraction
										// becomes the same fraction of backward speed, and a
										// backward one the same fraction forward. For example, a
										// target of 30 with a top forward speed of 60 becomes 0.5
										// times topBackwardSpeed.
										float percentFwd = Mathf.Clamp(this.mNode.speedTarget, 0f, float.PositiveInfinity) / this.mNode.topForwardSpeed;
										spFwd = Mathf.Abs(Mathf.Clamp(this.mNode.speedTarget, float.NegativeInfinity, 0f)) / Mathf.Abs(this.mNode.topBackwardSpeed) * this.mNode.topForwardSpeed;
										spBwd = percentFwd * this.mNode.topBackwardSpeed;
										madeChange = true;
									}
								}
								this.oldThrottleStick = stick_sliderP;
								// ThrottleSetAuto is called only on frames where some input
								// changed the throttle.
								if (madeChange)
								{
									this.ThrottleSetAuto(spFwd + spBwd, false);
								}
							}
							else
							{
								spFwd = 0f;
								spBwd = 0f;
								this.mNode.speedTarget = 0f;
							}
						}
					}
					else
					{
						this.mNode.speedTarget = spFwd + spBwd;
					}
					float inputNeedTurn = this.InputNeedTurn();
					// A mech that is not Normal or not powered gets zero turn input. While the
					// legs are auto-returning, the turn flags are left untouched.
					if (this.state != Mech.State.Normal || !this.power)
					{
						inputNeedTurn = 0f;
					}
					if (!this._legAutoReturning)
					{
						if (inputNeedTurn != 0f)
						{
							this.mNode.turningSpeedStick = Mathf.Abs(inputNeedTurn);
							this.mNode.leftNeed = (inputNeedTurn < 0f);
							this.mNode.rightNeed = (inputNeedTurn > 0f);
						}
						else
						{
							this.mNode.leftNeed = false;
							this.mNode.rightNeed = false;
							this.mNode.turningSpeedStick = 1f;
						}
					}
				}
				else
				{
					this.path = this.FollowPath(this.mNode, this.path);
				}
			}
			else
			{
				this.ResetAllMovementNeed();
			}
		}
		// Outside the Normal state, forward and backward speed decay at 4 per second and turning
		// speed at 1 per second, for every control mode.
		if (this.state != Mech.State.Normal)
		{
			this.mNode.speedTarget = 0f;
			this.mNode.speedBackward = Mathf.MoveTowards(this.mNode.speedBackward, 0f, Time.deltaTime * 4f);
			this.mNode.speedForward = Mathf.MoveTowards(this.mNode.speedForward, 0f, Time.deltaTime * 4f);
			this.mNode.turningSpeed_L = Mathf.MoveTowards(this.mNode.turningSpeed_L, 0f, Time.deltaTime);
			this.mNode.turningSpeed_R = Mathf.MoveTowards(this.mNode.turningSpeed_R, 0f, Time.deltaTime);
		}
		if (this.InputNeedButtonDown("Powerup"))
		{
			this.power = !this.power;
		}
		if (this.power)
		{
			// The state is taken before the toggle, so any change this frame sends exactly one
			// MASCon or MASCoff packet for a networked local player.
			bool mascWasEngaged = this._mascEngaged;
			if (this.InputNeedButtonDown("MASC toggle") && this.variant.masc != null)
			{
				this.mascEngaged = !this.mascEngaged;
			}
			if (this.networkedLocalPlayer)
			{
				if (this.mascEngaged != mascWasEngaged)
				{
					NetBenchPacket packet = null;
					if (this.mascEngaged)
					{
						packet = this.unit.Network_TriggerPacket(NetWrapper.DataType.MASCon, -2);
					}
					else
					{
						packet = this.unit.Network_TriggerPacket(NetWrapper.DataType.MASCoff, -2);
					}
					this.netBench.SendReliableFile(packet, 1);
				}
			}
			bool pressedJumpProperly = false;
			bool inputNeedJump;
			// Players and networked local players read the Jump button. Other mechs use
			// net_jumpNeed.
			if (this.controlMode == UnitEntity.ControlMode.Player || this.networkedLocalPlayer)
			{
				inputNeedJump = this.InputNeedButton("Jump");
			}
			else
			{
				inputNeedJump = this.net_jumpNeed;
			}
			if (inputNeedJump)
			{
				if (this.state == Mech.State.Normal)
				{
					// Fuel burns at 1.25 per second while held. For example, 3 fuel lasts 2.4 s,
					// and each second adds 20 to vertical speed.
					this.jumpjetFuel = Mathf.MoveTowards(this.jumpjetFuel, 0f, Time.deltaTime * 1.25f);
					if (this.jumpjetFuel > 0f)
					{
						this.mNode.speedVertical += Time.deltaTime * 20f;
						if (!this.mNode.airborne)
						{
							this.mNode.airborne = true;
							// The first frame of a jump marks the mech airborne and lifts it 0.25
							// units.
							this.mNode.transform.Translate(0f, 0.25f, 0f);
						}
						if (!this.jumpJetSound.isPlaying)
						{
							this.jumpJetSound.volume= Main.reader.soundVolume;
							this.jumpJetSound.Play();
						}
					}
					else if (this.jumpJetSound.isPlaying)
					{
						this.jumpJetSound.Stop();
					}
				}
				// Set whenever jump input is held, even with no fuel or a non-Normal state, and
				// then copied to net_jumping.
				pressedJumpProperly = true;
			}
			else if (this.jumpJetSound.isPlaying)
			{
				this.jumpJetSound.Stop();
			}
			this.jumpJetSound.volume = this.reader.soundVolume;
			if (this.networkedLocalPlayer)
			{
				this.net_jumping = pressedJumpProperly;
			}
			if (this.InputNeedButtonDown("Next OpPoint"))
			{
				if (this.reader.opPointNodes.Count > 0)
				{
					// With nothing selected, both cycle keys start at the first op point.
					if (this.selOpPoint == null)
					{
						this.selOpPoint = this.reader.opPointNodes[0];
					}
					else
					{
						this.selOpPoint = OpPointNode.NextOpPoint(this.reader.opPointNodes, this.selOpPoint);
					}
				}
			}
			if (this.InputNeedButtonDown("Previous OpPoint"))
			{
				if (this.reader.opPointNodes.Count > 0)
				{
					if (this.selOpPoint == null)
					{
						this.selOpPoint = this.reader.opPointNodes[0];
					}
					else
					{
						this.selOpPoint = OpPointNode.PrevOpPoint(this.reader.opPointNodes, this.selOpPoint);
					}
				}
			}
			if (this.InputNeedButtonDown("Nearest OpPoint"))
			{
				if (this.reader.opPointNodes.Count > 0)
				{
					OpPointNode closeNode = null;
					float closeDistance = float.PositiveInfinity;
					using (List<OpPointNode>.Enumerator nodeEnumerator = this.reader.opPointNodes.GetEnumerator())
					{
						while (nodeEnumerator.MoveNext())
						{
							OpPointNode n = nodeEnumerator.Current;
							// Straight-line distance from the mech; the first node seeds the
							// search.
							float dist = Vector3.Distance(base.transform.position, n.transform.position);
							if (closeNode == null)
							{
								closeNode = n;
								closeDistance = dist;
							}
							else if (dist < closeDistance)
							{
								closeNode = n;
								closeDistance = dist;
							}
						}
					}
					this.selOpPoint = closeNode;
				}
			}
			if (this.InputNeedButtonDown("Get up"))
			{
				if (this.state == Mech.State.Fallen)
				{
					// Getting up is allowed only from Fallen, and only after the animator's
					// customTimer reaches 1.
					if (this.myAnimator.customTimer >= 1f)
					{
						this.state = Mech.State.GetUp;
					}
				}
			}
			if (this.InputNeedButtonDown("Fire mode"))
			{
				// Any mode other than Group switches to Group.
				if (this.fireMode == UnitEntity.FireMode.Group)
				{
					this.fireMode = UnitEntity.FireMode.Linked;
				}
				else
				{
					this.fireMode = UnitEntity.FireMode.Group;
				}
			}
			if (this.InputNeedButtonDown("Next ammo"))
			{
				// The ammo packet is sent only when NextAmmo reports a change.
				if (this.NextAmmo())
				{
					if (this.networkedLocalPlayer)
					{
						NetBenchPacket packet = this.unit.Network_TriggerPacket(NetWrapper.DataType.ChangedAmmo, -2);
						this.netBench.SendReliableFile(packet, 1);
					}
				}
			}
			if (this.InputNeedButtonDown("Next weapon"))
			{
				this.NextWeaponOrGroup();
			}
			if (this.InputNeedButton("Lock torso"))
			{
				// On the first held frame, while the timer is still 0, the lock toggles. Holding
				// past 0.5 s forces it on, and releasing after that turns it off. For example, a
				// 0.2 s tap toggles the lock, while a 0.8 s hold locks only while held.
				if (this.torsoTwistLockToggleTimer > 0.5f)
				{
					this.torsoTwistLock = true;
				}
				else if (this.torsoTwistLockToggleTimer == 0f)
				{
					this.torsoTwistLock = !this.torsoTwistLock;
				}
				this.torsoTwistLockToggleTimer = Mathf.MoveTowards(this.torsoTwistLockToggleTimer, 1f, Time.deltaTime);
			}
			else
			{
				if (this.torsoTwistLockToggleTimer > 0.5f)
				{
					this.torsoTwistLock = false;
				}
				else if (this.torsoTwistLock)
				{
					// Runs on every frame the button is not held and the lock is on, so the
					// reticle keeps returning to center.
					this.ui.reticle.ToCenter(false);
				}
				this.torsoTwistLockToggleTimer = 0f;
			}
			if (this.InputNeedButtonDown("Torso autoreturn toggle"))
			{
				this.reader.quickSettings.torsoAutoReturn = !this.reader.quickSettings.torsoAutoReturn;
			}
			if (this.InputNeedButtonDown("Center legs to torso"))
			{
				this.StartLegAutoReturn();
			}
		}
		if (this.InputNeedButtonDown("External camera"))
		{
			// Cycles First, then ThirdSide, then ThirdHigh; any other camera mode is left
			// unchanged.
			if (this.cameraMode == Mech.CameraMode.First)
			{
				this.cameraMode = Mech.CameraMode.ThirdSide;
			}
			else if (this.cameraMode == Mech.CameraMode.ThirdSide)
			{
				this.cameraMode = Mech.CameraMode.ThirdHigh;
			}
			else if (this.cameraMode == Mech.CameraMode.ThirdHigh)
			{
				this.cameraMode = Mech.CameraMode.First;
			}
		}
		if (!this.remoteAIorOnlinePlayer)
		{
			// When instability exceeds the maximum on the ground, it resets to zero and a 50/50
			// roll picks a backward or forward fall. The fall only happens from the Idle
			// animation. Instability decays at 0.5 per second.
			if (this.instability > this.maxInstability)
			{
				if (!this.mNode.airborne)
				{
					this.instability = 0f;
					if (Random.Range(0, 2) == 0)
					{
						if (this.myAnimator.state == CustomAnimator.State.Idle)
						{
							this.myAnimator.state = CustomAnimator.State.FallenBackward;
						}
					}
					else if (this.myAnimator.state == CustomAnimator.State.Idle)
					{
						this.myAnimator.state = CustomAnimator.State.FallenForward;
					}
				}
			}
			this.instability = Mathf.MoveTowards(this.instability, 0f, Time.deltaTime * 0.5f);
		}
		if (this.InputNeedButtonDown("Eject"))
		{
			this.state = Mech.State.Destroyed;
		}
		if (!this._legAutoReturning)
		{
			// A twist outside the limits is eased back, not clamped. x is kept within plus or
			// minus torso_limits.x, and y between torso_limits.y and torso_limits.z.
			float easeRate = 2f;
			if (this.torsoTwist.x < -this.mechDfn.torso_limits.x)
			{
				this.torsoTwist.x = Mathf.Lerp(this.torsoTwist.x, -this.mechDfn.torso_limits.x, Time.deltaTime * easeRate);
			}
			else if (this.torsoTwist.x > this.mechDfn.torso_limits.x)
			{
				this.torsoTwist.x = Mathf.Lerp(this.torsoTwist.x, this.mechDfn.torso_limits.x, Time.deltaTime * easeRate);
			}
			if (this.torsoTwist.y < this.mechDfn.torso_limits.y)
			{
				this.torsoTwist.y = Mathf.Lerp(this.torsoTwist.y, this.mechDfn.torso_limits.y, Time.deltaTime * easeRate);
			}
			else if (this.torsoTwist.y > this.mechDfn.torso_limits.z)
			{
				this.torsoTwist.y = Mathf.Lerp(this.torsoTwist.y, this.mechDfn.torso_limits.z, Time.deltaTime * easeRate);
			}
		}
		RaycastHit raycastHit;
		// The ray starts hipStandPosition.magnitude above the node and stops at 10% of that
		// height. It snaps the mech up onto ground found in that band. For example, with a
		// magnitude of 10, ground at +3 is snapped to and ground at +0.5 is not.
		if (Physics.Raycast(this.mNode.transform.position + Vector3.up * this.hipStandPosition.magnitude, Vector3.down, out raycastHit, this.hipStandPosition.magnitude * 0.9f, Main.layer_solidGround))
		{
			this.mNode.transform.position = raycastHit.point;
		}
		if (this.power)
		{
			switch (this.controlMode)
			{
			case UnitEntity.ControlMode.Player:
			{
				Camera cameraMain = Camera.main;
				if (cameraMain != null)
				{
					// The aim point is the reticle's saved screen position projected 1200 units
					// from the camera.
					Vector3 reticleCoords = new Vector3(this.ui.reticle.savedMousePosition.x, this.ui.reticle.savedMousePosition.y, 1200f);
					this.aimPoint.position = cameraMain.ScreenToWorldPoint(reticleCoords);
					int layerRef = this.torsoCollider.gameObject.layer;
					this.torsoCollider.gameObject.layer = 2;
					bool raycastResult = false;
					Vector3 testPosition = cameraMain.transform.position;
					// Hits on this mech's own collider parts on layer 10 are skipped by restarting
					// 0.125 past the hit point. The loop ends on no hit or on any other hit.
					for (;;)
					{
						Vector3 dv = this.aimPoint.position - testPosition;
						raycastResult = Physics.Raycast(testPosition, dv, out raycastHit, dv.magnitude, Main.layer_noWeaponCollidees);
						if (!raycastResult)
						{
							break;
						}
						bool breaking = true;
						if (raycastHit.collider.gameObject != null)
						{
							if (raycastHit.collider.gameObject.layer == 10)
							{
								UnitColliderPart u_part = raycastHit.collider.gameObject.GetComponent<UnitColliderPart>();
								if (u_part != null)
								{
									if (u_part.mechOwner == this)
									{
										testPosition = raycastHit.point + (this.aimPoint.position - testPosition).normalized * 0.125f;
										raycastResult = false;
										breaking = false;
									}
								}
							}
						}
						if (breaking)
						{
							break;
						}
					}
					if (raycastResult)
					{
						this.aimPoint.position = raycastHit.point;
						this.aimedObject = raycastHit.collider.gameObject;
						if (this.InputNeedButtonDown("Target under reticle"))
						{
							// A unit part under the reticle wins. Otherwise aimedZAnimRef is used
							// if its structure has health left and one of the three radar or hit
							// activations.
							object target = null;
							if (this.aimedObject.layer == 10)
							{
								UnitColliderPart part = this.aimedObject.GetComponent<UnitColliderPart>();
								if (part != null)
								{
									target = part.unit;
								}
							}
							if (target == null)
							{
								if (this.aimedZAnimRef != null)
								{
									if (this.aimedZAnimRef.parentAnimDef != null)
									{
										if (this.aimedZAnimRef.parentAnimDef.health > 0f)
										{
											AnimDef.AnimActivation activation = this.aimedZAnimRef.parentAnimDef.activation;
											if (activation == AnimDef.AnimActivation.RadarRangeStart || activation == AnimDef.AnimActivation.RadarRangeEnd || activation == AnimDef.AnimActivation.WeaponOrCollideHit)
											{
												target = this.aimedZAnimRef;
											}
										}
									}
								}
							}
							this.target = target;
						}
					}
					else if (this.InputNeedButtonDown("Target under reticle"))
					{
						this.target = null;
					}
					if (this.InputNeedButtonDown("Next Enemy"))
					{
						this.EnemyMechTargetCycle();
					}
					this.torsoCollider.gameObject.layer = layerRef;
				}
				break;
			}
			case UnitEntity.ControlMode.AI:
			case UnitEntity.ControlMode.NetAILocal:
				this.AI_Aim();
				break;
			}
		}
		// A unit target that radar can no longer see is dropped.
		if (this.target != null && this.targetUnit != null)
		{
			if (!this.CanSeeOnRadar(this.targetUnit))
			{
				this.target = null;
			}
		}
		if (!(this.targetStructure != null) || !(this.targetStructure.parentAnimDef != null))
		{
			return;
		}
		// A destroyed structure target is dropped at once.
		if (this.targetStructure.parentAnimDef.health <= 0f)
		{
			this.target = null;
			return;
		}
		AnimDef.AnimActivation structureActivation = this.targetStructure.parentAnimDef.activation;
		if (structureActivation != AnimDef.AnimActivation.RadarRangeStart && structureActivation != AnimDef.AnimActivation.RadarRangeEnd && structureActivation != AnimDef.AnimActivation.WeaponOrCollideHit)
		{
			// A structure that no longer has a radar or hit activation can no longer be targeted.
			this.target = null;
		}
	}
	// Team Threat-dependant targetting suppression
	private void Zellbrigen()
	{
		// Only Clan mechs are checked. When the target is an enemy mech not in this mech's own
		// threat table, targetClaimed is set if the target's threats list any other Clan mech,
		// other than this one, with a positive value. For example, if clan mech C holds threat 5
		// on target B, the target counts as claimed.
		bool newTargetState = false;
		if (this.iff.teamType == IFF.TeamType.Clan)
		{
			if (this.targetUnit != null)
			{
				if (this.targetUnit.unitType == UnitEntity.UnitType.Mech)
				{ 
					if (this.iff.IsEnemy(this.targetUnit.iff))
					{
						if (!this.threats.ContainsKey(this.targetUnit))
						{
							foreach (KeyValuePair<UnitEntity, float> pair in this.targetUnit.mechOwner.threats)
							{
								if (pair.Key != this.targetUnit)
								{
									if (pair.Key.unitType == UnitEntity.UnitType.Mech)
									{
										if (pair.Key != this.unit)
										{
											if (pair.Key.mechOwner.iff.teamType == IFF.TeamType.Clan)
											{
												if (pair.Value > 0f)
												{
													newTargetState = true;
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}
		this.targetClaimed = newTargetState;
	}
}
