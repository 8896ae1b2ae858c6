/*
 * Holds static per-chassis tables (introduction year, Clan or Sphere tech, display names, fallback
 * tonnage, internal structure) and the loading of mech definitions and models from the reader's
 * raw data blocks, plus the per-instance logic of a mech. SetUp, run from Start, builds the model,
 * colliders, sounds and helper components and registers the mech and its UnitEntity with
 * Main.reader; Del undoes that registration and destroys the object. Much behaviour sits in
 * property setters: state drives colliders, animation, messages, network packets and scores, the
 * foot step-down values plant and lift the feet, cameraMode toggles the cockpit view, and target
 * keeps the threat tables of both mechs in step. Many properties forward to the UnitEntity that
 * `unit` adds on first use or to the Variant, so variant must be assigned before SetUp. AI,
 * AI_Aim, AnimUpdate and UpdateEngineSpeed turn that state into targeting, heat, steps, torso
 * twist, camera and speed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class Mech : MonoBehaviour
{
	//Chassis & team & role definition
	public static int ChasYear(Mech.Chassis id)
	{
		// Year per chassis; Uller has no case and falls to the default 3015.
		switch (id)
		{
			case Mech.Chassis.Centurion: return 2801;
			case Mech.Chassis.Atlas: return 2755;
			case Mech.Chassis.Awesome: return 2665;
			case Mech.Chassis.Vulture: return 2963;
			case Mech.Chassis.Orion: return 2525;
			case Mech.Chassis.Catapult: return 2561;
			case Mech.Chassis.Champion: return 2602;
			case Mech.Chassis.ClintIS: return 2507;
			case Mech.Chassis.Clint: return 2842;
			case Mech.Chassis.Annihilator: return 3005;
			case Mech.Chassis.Bushwacker: return 3053;
			case Mech.Chassis.Blackhawk: return 2870;
			case Mech.Chassis.Avatar: return 3056;
			case Mech.Chassis.Owens: return 3056;
			case Mech.Chassis.Strider: return 3056;
			case Mech.Chassis.Sunder: return 3056;
			case Mech.Chassis.Ryoken: return 2930;
			case Mech.Chassis.Madcat: return 2945;
			case Mech.Chassis.Shadowcat: return 3003;
			case Mech.Chassis.Firefly: return 2790;
			case Mech.Chassis.Loki: return 2926;
			case Mech.Chassis.Raven: return 3024;
			case Mech.Chassis.Masakari: return 2999;
			case Mech.Chassis.Cauldron: return 3049;
			case Mech.Chassis.Daishi: return 3010;
			case Mech.Chassis.Puma: return 3010;
			case Mech.Chassis.Supernova: return 2846;
			case Mech.Chassis.Thor: return 2872;
			case Mech.Chassis.Hollander: return 3054;
			case Mech.Chassis.BlackHawkSd: return 3073;
			case Mech.Chassis.BlackHawkKU: return 3055;
			default: return 3015;
		}
	}

	/// <summary>
	/// True when the viewer's team is Clan, its shortName is "comstar", the chassis is Sphere tech,
	/// or it is Clan tech and the year is after 3050. Only a Clan chassis seen by another team in
	/// 3050 or earlier stays unknown: a Madcat seen by an InnerSphere team gives false in 3050 and
	/// true in 3051.
	/// </summary>
	public static bool CanIDMech(IFF team, Mech.Chassis chassis, int year)
	{
		CriticalBlueprint.Tech tech = ChasTech(chassis);

		if (team.teamType == IFF.TeamType.Clan) return true;
		if (team.shortName == "comstar") return true;
		if (tech == CriticalBlueprint.Tech.Clan && year > 3050) return true;
		if (tech == CriticalBlueprint.Tech.Sphere) return true;

		return false;
	}

	/// <summary>
	/// The date is Main.year and the viewer is the given team; an unidentified chassis shows as
	/// "???".
	/// </summary>
	public static string ChassisDesignation(Mech.Chassis chassis, IFF team)
	{
		if (Mech.CanIDMech(team, chassis, Main.year))
		{
			return Mech.ChassisLoreName(chassis, team.teamType);
		}
		else
		{
			if (chassis == Mech.Chassis.Madcat)
			{
				// Unity's integer Random.Range leaves out its upper bound, so 0 and 1 are equally
				// likely, and repeated calls for the same Madcat can show different names.
				if (Random.Range(0, 2) == 0)
				{
					return "MAD";
				}else{
					return "CAT";
				}
			}
			return "???";
		}
	}

	// The order is stored as numbers in settings and variant files: append only.
	public enum Chassis
	{
		/// <summary>
		/// Member names also form file names in lower case, "dfn_&lt;name&gt;" for definitions and
		/// "mech_&lt;name&gt;.flt" for models, so renaming a member changes which files it loads.
		/// </summary>
		Centurion, Atlas, Awesome, Vulture, Orion, Catapult, Champion, ClintIS, Clint, Annihilator,
		Bushwacker, Blackhawk, Avatar, Owens, Strider, Sunder, Ryoken, Madcat, Shadowcat, Firefly,
		Loki, Raven, Masakari, Cauldron, Daishi, Puma, Supernova, Thor, Hollander, BlackHawkSd,
		BlackHawkKU, Uller
	}

	/// <summary>
	/// Which data set a chassis' definition and model come from; ChassisFromGame decides.
	/// </summary>
	public enum ChassisGame
	{
		Mech3,
		PM
	}

	/// <summary>
	/// Fifteen chassis, Uller among them, are Clan tech; every other chassis, including ClintIS and
	/// BlackHawkKU, is Sphere tech.
	/// </summary>
	public static CriticalBlueprint.Tech ChasTech(Mech.Chassis id)
	{
		switch (id)
		{
			case Mech.Chassis.Vulture:
			case Mech.Chassis.Clint:
			case Mech.Chassis.Blackhawk:
			case Mech.Chassis.Ryoken:
			case Mech.Chassis.Madcat:
			case Mech.Chassis.Shadowcat:
			case Mech.Chassis.Loki:
			case Mech.Chassis.Masakari:
			case Mech.Chassis.Cauldron:
			case Mech.Chassis.Daishi:
			case Mech.Chassis.Puma:
			case Mech.Chassis.Supernova:
			case Mech.Chassis.Thor:
			case Mech.Chassis.BlackHawkSd:
			case Mech.Chassis.Uller:
				return CriticalBlueprint.Tech.Clan;
			default: return CriticalBlueprint.Tech.Sphere;
		}
	}

	// Clan warriors use the Clan name of a design, everyone else the Inner Sphere reporting name.
	public static string ChassisLoreName(Mech.Chassis id, IFF.TeamType type)
	{
		// Only the Clan team type gets the Clan names; Inner Sphere, mercenary and pirate teams
		// all get the reporting names.
		bool clan = type == IFF.TeamType.Clan;
		switch (id)
		{
			case Mech.Chassis.Vulture: return clan ? "MAD DOG" : "VULTURE";
			case Mech.Chassis.Clint: return "CLINT IIC";
			case Mech.Chassis.ClintIS: return "CLINT";
			case Mech.Chassis.Blackhawk:
			case Mech.Chassis.BlackHawkSd: return clan ? "NOVA" : "BLACK HAWK";
			case Mech.Chassis.BlackHawkKU: return "BLACK HAWK-KU";
			case Mech.Chassis.Ryoken: return clan ? "STORMCROW" : "RYOKEN";
			case Mech.Chassis.Madcat: return clan ? "TIMBER WOLF" : "MAD CAT";
			case Mech.Chassis.Shadowcat: return "SHADOW CAT";
			case Mech.Chassis.Loki: return clan ? "HELLBRINGER" : "LOKI";
			case Mech.Chassis.Masakari: return clan ? "WARHAWK" : "MASAKARI";
			case Mech.Chassis.Cauldron: return clan ? "CAULDRON-BORN" : "EBON JAGUAR";
			case Mech.Chassis.Daishi: return clan ? "DIRE WOLF" : "DAISHI";
			case Mech.Chassis.Puma: return clan ? "ADDER" : "PUMA";
			case Mech.Chassis.Thor: return clan ? "SUMMONER" : "THOR";
			case Mech.Chassis.Uller: return clan ? "KIT FOX" : "ULLER";
			// Unlisted chassis show their enum name in capitals, e.g. Centurion as "CENTURION";
			// ClintIS has its own case because this would give "CLINTIS".
			default: return id.ToString().ToUpperInvariant();
		}
	}

	// A chassis belongs to the main game when the main reader data holds its definition,
	// otherwise to the PM data.
	public static ChassisGame ChassisFromGame(Mech.Chassis chassis)
	{
		// A chassis found in neither data set is still reported as PM.
		return HasDFN(Main.reader.rawMainReaderData, chassis) ? ChassisGame.Mech3 : ChassisGame.PM;
	}

	public static bool ChassisAvailable(Mech.Chassis chassis)
	{
		// Main data always counts; PM data counts only while usePMData is on.
		return ChassisFromGame(chassis) == ChassisGame.Mech3 || (Main.reader.usePMData && HasDFN(Main.reader.PMMainReaderData, chassis));
	}

	static bool HasDFN(Mech3AxInterop.Wrapper.RawDataBlock[] data, Mech.Chassis chassis)
	{
		// Madcat becomes "dfn_madcat", compared exactly (case-sensitive) with each block's
		// onlyFileName.
		string name = "dfn_" + chassis.ToString().ToLowerInvariant();
		return System.Array.Exists(data, d => d.onlyFileName == name);
	}

	// Suffix of skin i on a base texture name, e.g. "torso" + "_3".
	public static string SkinPrefix(int i)
	{
		return "_" + i;
	}

	// The definition's "tonnage"; without a definition the chassis' tabletop weight.
	public static float TonnageFromDFN(Mech.Chassis chassis, ZMechDFN dfn)
	{
		// Any definition with a tonnage entry wins; the table below applies only without one, e.g.
		// a Madcat gives 75.
		if (dfn != null && dfn.data["tonnage"] != null)
		{
			return dfn.data["tonnage"].AsFloat;
		}
		switch (chassis)
		{
			case Mech.Chassis.Firefly: case Mech.Chassis.Uller: return 30;
			case Mech.Chassis.Owens: case Mech.Chassis.Raven: case Mech.Chassis.Puma: case Mech.Chassis.Hollander: return 35;
			case Mech.Chassis.ClintIS: case Mech.Chassis.Clint: case Mech.Chassis.Strider: return 40;
			case Mech.Chassis.Shadowcat: return 45;
			case Mech.Chassis.Centurion: case Mech.Chassis.Blackhawk: case Mech.Chassis.BlackHawkSd: case Mech.Chassis.BlackHawkKU: return 50;
			case Mech.Chassis.Bushwacker: case Mech.Chassis.Ryoken: return 55;
			case Mech.Chassis.Vulture: case Mech.Chassis.Champion: return 60;
			case Mech.Chassis.Catapult: case Mech.Chassis.Loki: return 65;
			case Mech.Chassis.Avatar: case Mech.Chassis.Cauldron: case Mech.Chassis.Thor: return 70;
			case Mech.Chassis.Orion: case Mech.Chassis.Madcat: return 75;
			case Mech.Chassis.Awesome: return 80;
			case Mech.Chassis.Masakari: return 85;
			case Mech.Chassis.Sunder: case Mech.Chassis.Supernova: return 90;
			// Atlas, Annihilator and Daishi have no case and land here.
			default: return 100;
		}
	}

	// Tabletop internal structure table, rows for 20 to 100 tons in steps of 5; legs match side torsos.
	public static int Internals_Defaults(int tonnage, Critical.MechPart part)
	{
		// Integer division picks the row, clamped to 0..16: 75 tons gives 15 - 4 = 11, so centre
		// torso 23, side torso and legs 16, arms 12; 22 tons rounds down to the 20-ton row, and 10
		// or 120 tons clamp to the first or last row.
		int row = Mathf.Clamp(tonnage / 5 - 4, 0, 16);
		switch (part)
		{
			// The head has 3 whatever the tonnage.
			case Critical.MechPart.Head:
				return 3;
			case Critical.MechPart.TorsoC:
				return new int[] { 6, 8, 10, 11, 12, 14, 16, 18, 20, 21, 22, 23, 25, 27, 29, 30, 31 }[row];
			case Critical.MechPart.TorsoL:
			case Critical.MechPart.TorsoR:
			case Critical.MechPart.LegL:
			case Critical.MechPart.LegR:
				return new int[] { 5, 6, 7, 8, 10, 11, 12, 13, 14, 15, 15, 16, 17, 18, 19, 20, 21 }[row];
			case Critical.MechPart.ArmL:
			case Critical.MechPart.ArmR:
				return new int[] { 3, 4, 5, 6, 6, 7, 8, 9, 10, 10, 11, 12, 13, 14, 15, 16, 17 }[row];
		}
		// Parts with no case get no internal structure.
		return 0;
	}
	
	/// <summary>
	/// Side effects run only when the value differs from _state, but the assignment at the end
	/// always runs, and the GetUp case can reset value to _state to refuse the change.
	/// </summary>
	public State state
	{
		get
		{
			return _state;
		}
		set
		{
			if (_state != value)
			{
				// The torso collider is on only in Motion (the same value as Normal); Fallen,
				// GetUp and Destroyed turn it off.
				if (value != State.Motion)
				{
					torsoCollider.enabled = false;
				}else{
					torsoCollider.enabled = true;
				}

				switch (value)
				{
					// Motion equals Normal, so this case handles every return to Normal; the gyro
					// sound plays only when a Local-mode mech leaves GetUp.
					case State.Motion:
					{
						//Back on our feet
						if (controlMode == UnitEntity.ControlMode.Local && _state == State.GetUp)
						{
							betty.Play(betty.snd_gyro_ok);
						}
						break;
					}

					case State.Fallen:
					{
						//We fell offline
						if (controlMode == UnitEntity.ControlMode.Local)
						{
						betty.Play(betty.snd_gyro_overload);
						}
						break;
					}

					case State.GetUp:
					{
						// Whether the get-up request is honoured; a refused request leaves the
						// mech Fallen.
						bool doIt = false;

						//Legs are working?
						if (isLocalOrPlayer){
							// True unless both legs are broken: left OK and right broken passes,
							// both broken goes to the malfunction message.
							if ((leftLegOK != rightLegOK) || (leftLegOK && rightLegOK))
							{
								//Getting up can only occur 1 second after falling down.
								if (myAnimator.customTimer >= 1f){doIt = true;}
							}else{
								if (controlMode == UnitEntity.ControlMode.Local)
								{
									HDock.AddEntry("Leg actuator malfunction.");
								}
							}
						}else{
							//Any non local player can get up anytime.
							doIt = true;
						}

						//Do it
						if (_state == State.Fallen)
						{
							// Only a Fallen mech reacts; GetUp asked from any other state is
							// stored without touching the animator.
							if (doIt)
							{
								// Before the 1-second mark no animation is started, yet value
								// stays GetUp and the network order is still sent.
								if (myAnimator.customTimer >= 1f)
								{
									if (myAnimator.state == CustomAnimator.State.FallenForward)
									{
										myAnimator.state = CustomAnimator.State.GetUpForward;
									}else if (myAnimator.state == CustomAnimator.State.FallenBackward)
									{
										myAnimator.state = CustomAnimator.State.GetUpBackward;
									}else{
										// The animator is in no fallen pose, so the request is
										// dropped and the final assignment keeps the current
										// state.
										value = _state;
									}
								}

								//Network sync get up order
								if (networkedLocalPlayer)
								{
									// Destination -2 addresses all clients, as in RespawnOnRemote.
									NetBenchPacket np = unit.Network_TriggerPacket(NetWrapper.DataType.GetUp, -2);
									netBench.SendReliableFile(np);
								}
							}else{
								// Refused: the final assignment keeps Fallen.
								value = _state;
							}
						}
						break;
					}

					case State.Destroyed:
					{

						//Tells the local player that the mech he killed died.
						Mech localP =  Main.reader.playerMech;
						// The sound clip comes from this mech's betty but plays on the player's
						// mech.
						if (localP != null && iff.IsEnemy(localP.iff)){localP.betty.Play(betty.snd_targetDestroyed);}

						// Death narration and the respawn countdown run only when both conditions
						// hold.
						if (networkedLocalPlayer && controlMode == UnitEntity.ControlMode.Local)
						{
							UnitEntity killer = lastHit;
							// Narration needs a killer that is not Local-controlled; no killer or
							// a Local killer gives the single line in the else branch.
							if (killer != null && killer.controlMode != UnitEntity.ControlMode.Local)
							{
								/* 
								NETWORK "BETTY"
								- Betty only talks if the player has NOT been killed by
								another copy of the game playing (online).
								*/
								switch (iff.teamType)
								{
									//Clanner - death narration
									case IFF.TeamType.Clan:
									{
										// A Clan victim gets the honourable lines for a Clan
										// killer and one of two random lines for an Inner Sphere,
										// mercenary or pirate killer; other killer types add
										// nothing.
										switch (killer.iff.teamType)
										{
											case IFF.TeamType.InnerSphere:
											case IFF.TeamType.Mercenary:
											case IFF.TeamType.Pirate:
											{
												HDock.AddEntry(killer.iff.demonym + " freeborn trash " + killer.pilotName + " just defeated you.");
												if (Random.Range(0, 2) == 0)
												{
													HDock.AddEntry("You've disgraced your bloodline.");
												}else{
													HDock.AddEntry("Dezgra protocol initiated.");
												}
												break;
											}
											case IFF.TeamType.Clan:
											{
												HDock.AddEntry("Clanner " + killer.pilotName + " defeated you.");
												HDock.AddEntry("You fell in honorable combat.");
												break;
											}
										}
										break;
									}
									
									//LC - death narration
									case IFF.TeamType.Mercenary:
									case IFF.TeamType.InnerSphere:
									{
										switch (killer.iff.teamType)
										{
											case IFF.TeamType.Mercenary: HDock.AddEntry("You've been wrecked by " + killer.iff.demonym + " " + killer.pilotName); break;
											case IFF.TeamType.InnerSphere: HDock.AddEntry("You've been defeated by " + killer.pilotName); break;
											case IFF.TeamType.Pirate: HDock.AddEntry("You've been defeated by some punk named " + killer.pilotName); break;
											case IFF.TeamType.Clan:
											{
												HDock.AddEntry("Comstar message: You should've paid your phone bill.");
												HDock.AddEntry("Clanner " + killer.pilotName + " defeated you.");
												break;
											}
										}
										// Mercenary victims get this extra line after the
										// killer-specific one.
										if (iff.teamType == IFF.TeamType.Mercenary)
										{
											HDock.AddEntry("You will never retire like this...");
										}
										break;
									}
									
									//Pirate - death narration
									case IFF.TeamType.Pirate:
									{
										switch (killer.iff.teamType)
										{
											case IFF.TeamType.Mercenary: HDock.AddEntry("Capitalist scum " + killer.pilotName + " just wrecked you."); break;
											case IFF.TeamType.InnerSphere: HDock.AddEntry(killer.iff.demonym + " spheroid snob " + killer.pilotName + " just owned you."); break;
											case IFF.TeamType.Pirate: HDock.AddEntry(killer.pilotName + " just dumped a whole salvo of salt on you."); break;
											case IFF.TeamType.Clan:
											{
												HDock.AddEntry("Comstar message: You should've paid that commission in time.");
												HDock.AddEntry("Some furry named " + killer.pilotName + " destroyed you.");
												break;
											}
										}
										break;
									}
								}
							}else{
								HDock.AddEntry("Your mech doesn't like you. Or the other way around.");
							}
							// AnimUpdate counts this down to 0 while the mech is Destroyed.
							respawnTimer = 5f;
						}

						//Leaping fire effect
						GameObject fx0 = ParticleMachine.QuickFire(30f);
						// Parenting to the cockpit with worldPositionStays false and zeroing the
						// local position puts the fire at the cockpit origin; reparenting to
						// torsoPolygons then keeps that world position while the fire follows the
						// torso.
						fx0.transform.SetParent(cockpit, false);
						fx0.transform.localPosition = Vector3.zero;
						fx0.transform.SetParent(torsoPolygons);

						//Mech animation update
						if (state != State.Fallen) {myAnimator.state = CustomAnimator.State.Collapsed;}
						// The state check above still reads the previous value, since _state is
						// assigned only at the end, so a mech destroyed while Fallen keeps its
						// fallen pose. Only a cockpit view is moved out, through the cameraMode
						// setter.
						if (cameraMode == CameraMode.Cockpit)
						{
							if (iff.teamType != IFF.TeamType.Clan)
							{
								// Going to Ejected starts the eject effects in the cameraMode
								// setter.
								cameraMode = CameraMode.Ejected;
							}else{
								//Clanner inside won't be ejected.
								cameraMode = CameraMode.ThirdSide;
							}
						}

						//Sound effect
						if (sound_destroyed != null)
						{
							// Played at the torso's position at the reader's sound volume.
							AudioSource.PlayClipAtPoint(sound_destroyed.clip, torso.position, reader.soundVolume);
						}

						//Bang
						if (networkedLocalPlayer)
						{
							// The networked local player tells everyone it was destroyed and adds
							// one to both of its own defeat counters, read from its client entry.
							NetBenchPacket np = unit.Network_TriggerPacket(NetWrapper.DataType.Destroyed, -2);
							netBench.SendReliableFile(np);

							NetBenchClient client = null;
							// TryGetValue leaves client null when myClientID has no entry, and
							// then no counter changes.
							reader.network.clients.TryGetValue(reader.network.myClientID, out client);
							if (client != null)
							{
								reader.netBenchWrapper.SetMyDefeats(client.customInt2 + 1);
								reader.netBenchWrapper.SetMyDefeatsLocal(client.customInt6 + 1);
							}
						}else if (remoteAIorOnlinePlayer)
						{
							// For a remote victim, a score goes to this machine only when the last
							// hit came from a Local-controlled unit other than the victim.
							UnitEntity killer = lastHit;
							if (killer != null)
							{
								if (killer != this)
								{
									if (killer.controlMode == UnitEntity.ControlMode.Local)
									{
										NetBenchClient client = null;
										reader.network.clients.TryGetValue(reader.network.myClientID, out client);
										if (client != null)
										{
											reader.netBenchWrapper.SetMyScore(client.customInt1 + 1);
											reader.netBenchWrapper.SetMyScoreLocal(client.customInt5 + 1);
										}
									}
								}
							}
						}

						//Reset threats that will be dealt with after destroyed
						RemoveAllThreat();

						break;
					}
				}
			}
			// Stores the new, unchanged or reset value in every case.
			_state = value;
		}
	}

	/// <summary>
	/// A foot plants when its step-down value crosses from zero or above to below zero, and lifts
	/// when it returns to zero or above: 0.2 to -0.1 plants (step sound at half volume), -0.1 to
	/// -0.3 changes nothing, -0.3 to 0 lifts.
	/// </summary>
	private float footR_stepDown
	{
		get
		{
			return _footR_stepDown;
		}
		set
		{
			if (value != _footR_stepDown)
			{
				if (value < 0)
				{
					if (_footR_stepDown >= 0)
					{
						if (!footR_planted)
						{
							footR_planted = true;
							if (footTestSound != null)
							{
								AudioSource.PlayClipAtPoint(footTestSound.clip, rFoot.position, reader.soundVolume * 0.5f);
							}
							// The foot's forward with the ground's slope normal as up lays the
							// foot flat on the slope; AnimUpdate holds this rotation while
							// planted.
							footR_plantedRot = Quaternion.LookRotation(rFoot.forward, mNode.slopeNormal);
						}
					}
				}else{
					if (_footR_stepDown < 0 && footR_planted)
					{
						footR_planted = false;
					}
				}
			}
			_footR_stepDown = value;
		}
	}

	/// <summary>
	/// Left-foot twin of footR_stepDown, fed with the opposite phase by AnimUpdate.
	/// </summary>
	private float footL_stepDown
	{
		get
		{
			return _footL_stepDown;
		}
		set
		{
			if (value != _footL_stepDown)
			{
				if (value < 0)
				{
					if (_footL_stepDown >= 0)
					{
						if (!footL_planted)
						{
							footL_planted = true;
							if (footTestSound != null)
							{
								AudioSource.PlayClipAtPoint(footTestSound.clip, lFoot.position, reader.soundVolume * 0.5f);
							}
							footL_plantedRot = Quaternion.LookRotation(lFoot.forward, mNode.slopeNormal);
						}
					}
				}else{
					if (_footL_stepDown < 0 && footL_planted)
					{
						footL_planted = false;
					}
				}
			}
			_footL_stepDown = value;
		}
	}

	/// <summary>
	/// Reading or writing goes through `unit`, which adds the UnitEntity on first use.
	/// </summary>
	public UnitEntity.ControlMode controlMode
	{
		get{return unit.controlMode;}
		set{unit.controlMode = value;}
	}

	/// <summary>
	/// Effects run only on a real change; SetUp writes _cameraMode directly to arrange one.
	/// </summary>
	public Mech.CameraMode cameraMode
	{
		get
		{
			return _cameraMode;
		}
		set
		{
			if (value != _cameraMode)
			{
				// Without a cockpit (skipped or not in the model) the cockpit toggle and eject
				// effects are skipped.
				if (cockpit != null)
				{
					if (value == CameraMode.Cockpit)
					{
						cockpit.gameObject.SetActive(true);
						// A Local mech hides its own torso mesh while viewed from the cockpit.
						if (controlMode == UnitEntity.ControlMode.Local){_torsoMesh.enabled = false;}
					}
					else
					{
						cockpit.gameObject.SetActive(false);
						if (controlMode == UnitEntity.ControlMode.Local){_torsoMesh.enabled = true;}
					}

					if (value == CameraMode.Ejected)
					{
						camEjectAccel = 1f;
						// A trail hangs one unit below the main camera and is destroyed after 10
						// seconds.
						GameObject ps = ParticleMachine.QuickMissileTrail();
						ps.transform.SetParent(Camera.main.transform);
						ps.transform.localPosition = Vector3.down;
						GameObject.Destroy(ps, 10f);
					}
				}

				// For mechs not under Local control the head light loses its flare when leaving
				// the cockpit view and gets prefab 2 on entering it; `as` gives null if that
				// prefab is not a Flare.
				if (controlMode != UnitEntity.ControlMode.Local && headLightComponent != null)
				{
					if (_cameraMode == CameraMode.Cockpit)
					{
						headLightComponent.flare = null;
					}else if (value == CameraMode.Cockpit)
					{
						headLightComponent.flare = reader.prefabs[2] as Flare;
					}
				}
			}
			_cameraMode = value;
		}
	}

	/// <summary>
	/// Locking remembers the mouse position; unlocking puts the mouse and the reticle back there.
	/// AnimUpdate ignores mouse movement while locked.
	/// </summary>
	public bool torsoTwistLock
	{
		get
		{
			return _torsoTwistLock;
		}
		set
		{
			if (value != _torsoTwistLock)
			{
				if (value == true)
				{
					_torsoLock_mousePosition = Main.mousePosition;
				}else{
					MouseWrapper.SetMouse(_torsoLock_mousePosition);
					ui.reticle.savedMousePosition = _torsoLock_mousePosition;
				}
			}
			_torsoTwistLock = value;
		}
	}

	public Transform torsoPolygons
	{
		get{return _torsoPolygons;}
	}

	public MeshRenderer torsoMesh
	{
		get{return _torsoMesh;}
	}

	/// <summary>
	/// Worked out once from chassis and then kept, e.g. "madcat".
	/// </summary>
	private string chassisCodename
	{
		get
		{
			if (_chassisCodename == null)
			{
				_chassisCodename = chassis.ToString().ToLowerInvariant();
			}
			return _chassisCodename;
		}
	}
	
	public Transform aimPoint{get{return unit.aimPoint;}}

	/// <summary>
	/// On a change the cached ZAnimDefRefNode of the new object is looked up, or cleared for null.
	/// </summary>
	public GameObject aimedObject
	{
		get
		{
			return _aimedObject;
		}
		set
		{
			if (_aimedObject != value)
			{
				//Annoying thing that must be watched over
				aimedZAnimRef = null;
				if (value != null)
				{
					aimedZAnimRef = value.GetComponent<ZAnimDefRefNode>();
				}
			}
			_aimedObject = value;
		}
	}
	
	public UnitEntity.FireMode fireMode{
		get{return unit.fireMode;}
		set{unit.fireMode = value;}
	}
	
	/// <summary>
	/// The networked local player sends the new weapon's key in weapons; a weapon not in the table
	/// sends nothing but is still selected, and if two keys hold the same weapon the last one
	/// enumerated is sent.
	/// </summary>
	public Weapon currentWeapon
	{
		get
		{
			return variant.currentWeapon;
		}
		set
		{
			if (networkedLocalPlayer && value != variant.currentWeapon)
			{
				int weaponKey = -1;
				foreach (KeyValuePair<int, Weapon> w in weapons)
				{
					if (w.Value == value){weaponKey = w.Key;}
				}

				if (weaponKey != -1)
				{	
					NetBenchPacket np = unit.Network_IntPacket(NetWrapper.DataType.WeapSelect, weaponKey);
					netBench.SendReliableFile(np);
				}
			}
			variant.currentWeapon = value;
		}
	}

	/// <summary>
	/// Only a powered, living Local mech speaks; any pending announcement is stopped so only the
	/// latest selection is voiced.
	/// </summary>
	private void NewWeaponSelect_Say(Weapon newWeapon)
	{
		if (controlMode == UnitEntity.ControlMode.Local && power && state != State.Destroyed)
		{
			if (cockpitSounds.source.isPlaying){cockpitSounds.Stop();}
			cockpitSounds.Play(cockpitSounds.mechlab_move);
			if (changeWeaponSay_rutine != null)
			{
				StopCoroutine(changeWeaponSay_rutine);
				changeWeaponSay_rutine = null;
			}
			if (reader.quickSettings.bettyWeapons)
			{
				betty.Stop();
				changeWeaponSay_rutine = StartCoroutine(ChangeWeapon_Say(newWeapon));
			}
		}
	}

	public Critical.Group weaponGroup
	{
		get
		{return unit.weaponGroup;}
		set
		{unit.weaponGroup = value;}
	}

	/// <summary>
	/// After 0.25 s, collects the distinct voice clips of weapons whose group bits overlap newG and
	/// plays them, with the third argument true for every clip after the first. A clip equal to the
	/// last one spoken is skipped: if the previous announcement was A, a group with clips A, B says
	/// only B.
	/// </summary>
	private IEnumerator ChangeGroup_Say(Critical.Group newG)
	{
		yield return new WaitForSeconds(0.25f);

		int played = 0;
		List<ZSound> betties = new List<ZSound>();
		foreach (Weapon w in weapons.Values)
		{
			if ((w.crit.group & newG) != 0 && w.crit.bettySound != null)
			{
				if (whatSheSaid != w.crit.bettySound)
				{
					whatSheSaid = w.crit.bettySound;
					if (!betties.Contains(w.crit.bettySound))
					{
						betties.Add(w.crit.bettySound);
					}
				}
			}
		}

		foreach (ZSound b in betties)
		{
			betty.Play(b, 0, played > 0);
			played++;
		}

		// Clearing the handle tells NextWeaponOrGroup that no announcement is pending.
		changeGroupSay_rutine = null;
		yield return null;
	}

	/// <summary>
	/// Same 0.25 s delay; repeats of the last spoken clip stay silent.
	/// </summary>
	private IEnumerator ChangeWeapon_Say(Weapon w)
	{
		yield return new WaitForSeconds(0.25f);

		if (w.crit.bettySound != null && whatSheSaid != w.crit.bettySound)
		{
			whatSheSaid = w.crit.bettySound;
			betty.Play(w.crit.bettySound);
		}

		changeWeaponSay_rutine = null;
		yield return null;
	}
	
	public Dictionary<int, Weapon> weapons
	{
		get{return variant.weapons;}
	}
	
	/// <summary>
	/// Static cache shared by every mech, created on first use.
	/// </summary>
	public static Dictionary<Chassis, ZMechDFN> mechDefinitions
	{
		get
		{
			if (_mechDefinitions == null){_mechDefinitions = new Dictionary<Chassis, ZMechDFN>();}
			return _mechDefinitions;
		}
	}
	
	/// <summary>
	/// Looks in the PM blocks for PM chassis and in the main blocks otherwise, parsing the matching
	/// "dfn_" block with SimpleJSON. Misses are cached as null too, so a missing definition is
	/// searched only once.
	/// </summary>
	public static ZMechDFN GetMechDFN(Chassis chassis)
	{	
		ZMechDFN m = null;
		if (!mechDefinitions.TryGetValue(chassis, out m))
		{
			string chassisCodename = chassis.ToString().ToLowerInvariant();
			
			var dataBlocks = Main.reader.rawMainReaderData;
			if (ChassisFromGame(chassis) == ChassisGame.PM)
			{
				dataBlocks = Main.reader.PMMainReaderData;
			}	
			
			foreach (Mech3AxInterop.Wrapper.RawDataBlock d in dataBlocks)
			{
				if (d.onlyFileName == "dfn_" + chassisCodename)
				{
					m = new ZMechDFN();
					m.chassis = chassis;
					m.data = SimpleJSON.JSON.Parse(d.dataAsText);
					break;
				}
			}
			mechDefinitions.Add(chassis, m);
		}
		return m;
	}

	/// <summary>
	/// Loads "mech_&lt;codename&gt;.flt" with the loader and material set of the given game and the
	/// chosen skin; any other game value returns null.
	/// </summary>
	public static GameObject MechModel(string chassisCodename, ChassisGame fromGame, int skin = 0)
	{
		string fileName = "mech_" + chassisCodename + ".flt";
		GameObject model = null;
		switch (fromGame)
		{
			case ChassisGame.Mech3:
				model = Main.LoadIndObject3D(Main.reader.LoadData_MechnameAndPrefix(fileName), Main.reader.mechMaterialsMW, skin);
				break;
			case ChassisGame.PM:
				model = Main.LoadIndObject3D(Main.reader.LoadData_MechnameAndPrefixPM(fileName), Main.reader.mechMaterialsPM, skin);
				break;
			default:
				return null;
		}

		//The head node stays hidden on the model
		if (model != null)
		{
			// A "head" node, if the model has one, is switched off.
			Transform headNode = Main.FindByName(model.transform, "head");
			if (headNode != null)
			{
				headNode.gameObject.SetActive(false);
			}
		}
		return model;
	}

	/// <summary>
	/// Derives the codename and game from the chassis.
	/// </summary>
	public static GameObject MechModel(Chassis chas, int skin = 0)
	{
		return MechModel(chas.ToString().ToLowerInvariant(), ChassisFromGame(chas), skin);
	}

	/// <summary>
	/// SetUp guards itself, so an earlier direct call makes this one do nothing.
	/// </summary>
	private void Start()
	{
		SetUp();
	}

	public Transform rFoot;

	/// <summary>
	/// Normal and Motion share the value 0, so a new mech starts Normal and the setter's Motion
	/// case covers Normal.
	/// </summary>
	public enum State
	{
		Normal,
		Motion = Normal,
		Fallen,
		GetUp,
		Destroyed
	}

	/// <summary>
	/// Cockpit and First share 0, the default of _cameraMode until SetUp sets it.
	/// </summary>
	public enum CameraMode
	{
		Cockpit,
		First = Cockpit,
		ThirdSide,
		ThirdHigh,
		Ejected
	}

	// Main names the human's mode Mech.ControlMode.User.
	public static class ControlMode
	{
		public const UnitEntity.ControlMode User = UnitEntity.ControlMode.Player;
	}

	private static Dictionary<Chassis, ZMechDFN> _mechDefinitions;
	private State _state;
	private CameraMode _cameraMode;
	private bool _torsoTwistLock;
	private Vector2 _torsoLock_mousePosition;
	private GameObject _aimedObject;
	private string _chassisCodename;
	private float _footR_stepDown;
	private float _footL_stepDown;
	private MeshRenderer _torsoMesh;
	private Transform _torsoPolygons;
	private int _heatsinkNumber;
	/// <summary>
	/// Cooling subtracted from the heat gain in AnimUpdate.
	/// </summary>
	private float _heatsinkPower;
	private bool _legAutoReturning;
	private bool _mascEngaged;
	private UnitEntity _unit;
	private object _target;
	private Dictionary<UnitEntity, float> _threats;
	private Dictionary<Weapon, Critical> _weaponAmmo;
	private bool _setUp;
	private GameObject model;
	/// <summary>
	/// The torso's loaded local rotation; twist and pitch are applied on top of it.
	/// </summary>
	private Quaternion torsoRest = Quaternion.identity;
	/// <summary>
	/// Walking phase kept in [0, 2); below 1 the right foot is down, from 1 the left.
	/// </summary>
	private float stepPhase;
	/// <summary>
	/// Armour damage total at the last check; SetUp seeds it so damage already taken adds no
	/// instability.
	/// </summary>
	private float lastDamage;
	private ZSound flushSound;

	// Links
	public Variant variant;
	public Chassis chassis;
	public MechNode mNode;
	public CustomAnimator myAnimator;
	public ReticleZoom retZoom;
	public UnitColliderManager unitColliderManager;
	public Betty betty;
	public CockpitSounds cockpitSounds;
	private MechNetworkController myNetworkControllerRaw;

	/// <summary>
	/// The first read adds a UnitEntity to this object and links it back as a mech; every property
	/// forwarding to the unit goes through here.
	/// </summary>
	public UnitEntity unit
	{
		get
		{
			if (_unit == null)
			{
				_unit = gameObject.AddComponent<UnitEntity>();
				_unit.mechOwner = this;
				_unit.unitType = UnitEntity.UnitType.Mech;
			}
			return _unit;
		}
	}

	public IFF iff
	{
		get{return unit.iff;}
		set{unit.iff = value;}
	}

	public Main reader{get{return Main.reader;}}
	public MainUI ui{get{return MainUI.mainUI;}}
	public NetBench netBench{get{return reader.network;}}
	public ZMechDFN mechDfn{get{return variant.mechDefinition;}}
	public List<Critical> criticals{get{return variant.criticals;}}

	/// <summary>
	/// A plain object created on first read.
	/// </summary>
	public MechNetworkController myNetworkController
	{
		get
		{
			if (myNetworkControllerRaw == null){myNetworkControllerRaw = new MechNetworkController();}
			return myNetworkControllerRaw;
		}
	}

	// Transforms, renderers, sounds
	public Transform cockpit;
	public Transform torso;
	public Transform lFoot;
	public Transform larm;
	public Transform rarm;
	public Collider torsoCollider;
	public Light headLightComponent;
	public Vector3 hipStandPosition;
	public AudioSource engineSound;
	public AudioSource jumpJetSound;
	public ZSound sound_destroyed;
	public ZSound footTestSound;
	public ZSound whatSheSaid;
	public bool footR_planted;
	public bool footL_planted;
	public Quaternion footR_plantedRot = Quaternion.identity;
	public Quaternion footL_plantedRot = Quaternion.identity;

	// State
	public bool isLocalOrPlayer{get{return controlMode == UnitEntity.ControlMode.Player;}}
	public bool networkedLocalPlayer{get{return reader.networked && controlMode == UnitEntity.ControlMode.Player;}}
	public bool remoteAIorOnlinePlayer
	{
		get{return controlMode == UnitEntity.ControlMode.RemoteAI || controlMode == UnitEntity.ControlMode.OnlinePlayer;}
	}
	public bool power = true;
	/// <summary>
	/// False without sensors or with broken ones, and then CanSeeOnRadar is false for every unit.
	/// </summary>
	public bool sensors{get{return variant.sensors != null && variant.sensors.functional;}}
	public float respawnTimer;
	public float camEjectAccel;
	public Quaternion extraCameraRotation = Quaternion.identity;
	public UnitEntity lastHit;

	// Heat: Main.heatMultiplier units to a tabletop heat point
	public float heat;
	public bool heatLevelHighest;
	public float timeOverheated;
	public bool forcedShutdown;
	public float forcedShutdownTimer;
	public bool shutdownOverride;
	public int heatsinkNumber{get{return _heatsinkNumber;}}

	// A one-use pod that has not been used yet.
	public Critical coolantPod
	{
		get
		{
			// First match in criticals order; null when none is left.
			return criticals.Find(c => c.blueprint.specificType == CriticalBlueprint.SpecificType.CoolantPod && c.functional && c.customInt1 < 1);
		}
	}

	// Motion, legs, jumping
	public int leftLegActuators;
	public int rightLegActuators;
	public bool leftLegOK = true;
	public bool rightLegOK = true;
	public Critical hipActuatorL;
	public Critical hipActuatorR;
	// Tabletop: 20 damage in a short time calls for a piloting roll.
	public float instability;
	/// <summary>
	/// Instability grows by each rise in armour damage, counted in AnimUpdate.
	/// </summary>
	public float maxInstability = 20f;
	public float jumpjetFuel;
	public int maxjumpjets;
	public float oldThrottleStick;
	// Autopilot route, nearest point first; null when driven by hand.
	public List<Vector3> path;
	// x yaw, y pitch, degrees.
	public Vector2 torsoTwist;
	public float torsoTwistLockToggleTimer;
	public bool net_fwdNeed;
	public bool net_bwdNeed;
	public bool net_jumping;
	public bool net_jumpNeed;

	public bool mascEngaged
	{
		get{return _mascEngaged;}
		set{_mascEngaged = value;}
	}

	// Targeting
	public bool targetClaimed;
	public ZAnimDefRefNode aimedZAnimRef;
	public OpPointNode selOpPoint;
	private Coroutine changeWeaponSay_rutine;
	private Coroutine changeGroupSay_rutine;

	// Units engaging this mech; kept on the target's table by the target setter.
	public Dictionary<UnitEntity, float> threats
	{
		get
		{
			if (_threats == null){_threats = new Dictionary<UnitEntity, float>();}
			return _threats;
		}
	}

	private Dictionary<Weapon, Critical> weaponAmmo
	{
		get
		{
			if (_weaponAmmo == null){_weaponAmmo = new Dictionary<Weapon, Critical>();}
			return _weaponAmmo;
		}
	}

	public object target
	{
		get{return _target;}
		set
		{
			// Removes this unit from the old target mech's threats and adds it to the new one's
			// with weight 1; structures and units without a mech touch no table, and setting the
			// same target removes and re-adds the entry.
			if (targetUnit != null && targetUnit.mechOwner != null){targetUnit.mechOwner.threats.Remove(unit);}
			_target = value;
			if (targetUnit != null && targetUnit.mechOwner != null){targetUnit.mechOwner.threats[unit] = 1f;}
		}
	}

	/// <summary>
	/// Each view is null when the target is of the other kind.
	/// </summary>
	public UnitEntity targetUnit{get{return _target as UnitEntity;}}
	public ZAnimDefRefNode targetStructure{get{return _target as ZAnimDefRefNode;}}
	public bool reticleZoomed{get{return retZoom != null && retZoom.mode == ReticleZoom.Mode.Open;}}

	// Builds the mech from its variant. Start runs it again, so a second call does nothing.
	public void SetUp()
	{
		if (_setUp){return;}
		_setUp = true;

		// The player gets Main.playerName, any other mech its chassis name, unless a name was set
		// before.
		if (unit.pilotName == null){unit.pilotName = isLocalOrPlayer ? Main.playerName : chassis.ToString();}
		model = MechModel(chassis, variant.skin);
		model.transform.SetParent(transform, false);

		// Finds a named model node, or creates an empty one under the fallback, so the later code
		// always gets a transform.
		Transform FindPart(string n, Transform fallback)
		{
			Transform t = Main.FindByName(model.transform, n);
			if (t == null)
			{
				t = new GameObject(n).transform;
				t.SetParent(fallback, false);
			}
			return t;
		}
		// A model without a "torso" node uses its root as torso.
		torso = Main.FindByName(model.transform, "torso") ?? model.transform;
		torsoRest = torso.localRotation;
		_torsoPolygons = torso;
		_torsoMesh = torso.GetComponent<MeshRenderer>();
		// Null when cockpits are skipped or the model has none; the cockpit camera then uses the
		// torso.
		cockpit = reader.skipCockpits ? null : Main.FindByName(model.transform, "cockpit");
		lFoot = FindPart("lfoot", model.transform);
		rFoot = FindPart("rfoot", model.transform);
		larm = FindPart("larm", torso);
		rarm = FindPart("rarm", torso);
		Transform hip = Main.FindByName(model.transform, "hip") ?? torso;
		// Hip offset from the mech's origin in world space at setup time.
		hipStandPosition = hip.position - transform.position;

		mNode = gameObject.AddComponent<MechNode>();
		myAnimator = gameObject.AddComponent<CustomAnimator>();
		myAnimator.body = model.transform;

		// Damage colliders on layer 10, sized to the section's mesh.
		unitColliderManager = gameObject.AddComponent<UnitColliderManager>();
		// Adds a layer-10 box on the section, sized to its mesh bounds; without a MeshRenderer it
		// stays Unity's default 1-unit box. Only the centre torso and the two arms get colliders
		// here.
		Collider AddCollider(Transform t, Critical.MechPart p)
		{
			GameObject go = new GameObject(p + " collider");
			go.layer = 10;
			go.transform.SetParent(t, false);
			BoxCollider bc = go.AddComponent<BoxCollider>();
			MeshRenderer mr = t.GetComponent<MeshRenderer>();
			if (mr != null)
			{
				go.transform.position = mr.bounds.center;
				bc.size = mr.bounds.size;
			}
			UnitColliderPart part = go.AddComponent<UnitColliderPart>();
			part.mechOwner = this;
			part.unit = unit;
			part.mechPart = p;
			unitColliderManager.parts.Add(part);
			return bc;
		}
		// The state setter switches this collider.
		torsoCollider = AddCollider(torso, Critical.MechPart.TorsoC);
		AddCollider(larm, Critical.MechPart.ArmL);
		AddCollider(rarm, Critical.MechPart.ArmR);

		// Starts 100 units ahead; AI_Aim moves it.
		unit.aimPoint = new GameObject("Aim point").transform;
		unit.aimPoint.SetParent(transform, false);
		unit.aimPoint.localPosition = Vector3.forward * 100f;

		// The light follows the torso; the cameraMode setter handles its flare.
		headLightComponent = new GameObject("Head light").AddComponent<Light>();
		headLightComponent.transform.SetParent(torso, false);

		// Null when the name is missing or no sound table exists; ?.clip then leaves the clip
		// null.
		ZSound Sound(string n)
		{
			ZSound s = null;
			if (reader.sounds != null){reader.sounds.TryGetValue(n, out s);}
			return s;
		}
		sound_destroyed = Sound("mech_destroyed");
		footTestSound = Sound("footstep");
		flushSound = Sound("coolant_flush");
		engineSound = gameObject.AddComponent<AudioSource>();
		engineSound.clip = Sound("engine")?.clip;
		engineSound.loop = true;
		// The engine loops from the start at zero volume.
		engineSound.volume = 0f;
		engineSound.Play();
		jumpJetSound = gameObject.AddComponent<AudioSource>();
		jumpJetSound.clip = Sound("jumpjet")?.clip;
		jumpJetSound.loop = true;
		betty = gameObject.AddComponent<Betty>();
		cockpitSounds = gameObject.AddComponent<CockpitSounds>();
		if (isLocalOrPlayer){retZoom = gameObject.AddComponent<ReticleZoom>();}

		// Runs the camera setter once for the local player's starting cockpit view.
		_cameraMode = CameraMode.ThirdSide;
		// Other mechs stay in ThirdSide without the setter running, so their cockpit and torso
		// mesh stay as loaded.
		if (isLocalOrPlayer){cameraMode = CameraMode.Cockpit;}
		// One unit of fuel per jump jet.
		jumpjetFuel = variant.jumpjetCount;
		foreach (FloatPair f in variant.armor.Values){lastDamage += f.damage;}

		// Checks keep a repeated registration from adding duplicates.
		if (!reader.mechs.Contains(this)){reader.mechs.Add(this);}
		if (!reader.units.Contains(unit)){reader.units.Add(unit);}
		variant.mechUser = this;
	}

	// Tears the mech down; sendClear also tells the other clients to drop their copy.
	public void Del(bool sendClear)
	{
		if (sendClear && networkedLocalPlayer)
		{
			SendReliableFile(unit.Network_TriggerPacket(NetWrapper.DataType.ClearMech, -2));
		}
		DestroyHUD();
		// Goes through the target setter, so this unit also leaves its target's threat table.
		target = null;
		RemoveAllThreat();
		reader.mechs.Remove(this);
		reader.units.Remove(unit);
		NeutralizeNetState();
		Destroy(gameObject);
	}

	/// <summary>
	/// Removes the reticle zoom component and silences both voices.
	/// </summary>
	private void DestroyHUD()
	{
		if (retZoom != null)
		{
			Destroy(retZoom);
			retZoom = null;
		}
		if (betty != null){betty.Stop();}
		if (cockpitSounds != null){cockpitSounds.Stop();}
	}

	// Tells the other clients (destination -2: all) that this mech entered the field.
	public void RespawnOnRemote(int destination, bool announce)
	{
		if (networkedLocalPlayer)
		{
			// The chassis travels as its number, which is why the enum may only grow at the end.
			SendReliableFile(unit.Network_IntPacket(NetWrapper.DataType.Respawn, (int)chassis, destination));
		}
		if (announce && controlMode == UnitEntity.ControlMode.Player)
		{
			HDock.AddEntry(ChassisDesignation(chassis, iff) + " online.");
		}
	}

	// This mech stops engaging anyone, and nobody counts as engaging it.
	private void RemoveAllThreat()
	{
		// Clears this mech's own table, then removes this unit from every registered mech's table.
		threats.Clear();
		foreach (Mech m in reader.mechs)
		{
			m.threats.Remove(unit);
		}
	}

	// AI mechs get up, pick the nearest enemy on radar and close in to 200 units, or follow a path.
	private void AI()
	{
		// Only AI and NetAILocal mechs think here.
		if (controlMode != UnitEntity.ControlMode.AI && controlMode != UnitEntity.ControlMode.NetAILocal){return;}
		// One second after a fall the AI asks to stand; non-player mechs always pass the leg check
		// in the state setter.
		if (state == State.Fallen && myAnimator.customTimer >= 1f)
		{
			state = State.GetUp;
		}
		// Fallen, getting up, destroyed or unpowered mechs stop all movement requests.
		if (state != State.Normal || !power)
		{
			ResetAllMovementNeed();
			return;
		}
		// Picks a new target when there is no unit target or its mech is destroyed; a structure
		// target counts as none. The nearest living enemy on radar wins, and with none the target
		// becomes null.
		if (targetUnit == null || (targetUnit.mechOwner != null && targetUnit.mechOwner.state == State.Destroyed))
		{
			UnitEntity best = null;
			float bestDist = float.PositiveInfinity;
			foreach (UnitEntity u in reader.units)
			{
				float d = Vector3.Distance(transform.position, u.transform.position);
				if (u != unit && d < bestDist && iff.IsEnemy(u.iff) && CanSeeOnRadar(u) && (u.mechOwner == null || u.mechOwner.state != State.Destroyed))
				{
					best = u;
					bestDist = d;
				}
			}
			target = best;
		}
		// A set path takes priority; FollowPath returns null at its end, which ends path mode.
		if (path != null)
		{
			path = FollowPath(mNode, path);
		}
		else if (targetUnit != null && Vector3.Distance(transform.position, targetUnit.transform.position) > 200f)
		{
			// Beyond 200 units the AI walks straight at the target with a one-point route; within
			// 200 it stops.
			FollowPath(mNode, new List<Vector3>{targetUnit.transform.position});
		}
		else
		{
			ResetAllMovementNeed();
		}
	}

	// Aims at the target and turns the torso to it.
	private void AI_Aim()
	{
		// Aims at the target mech's torso, a plain unit's origin, a structure, or 100 units ahead.
		if (targetUnit != null)
		{
			aimPoint.position = targetUnit.mechOwner != null ? targetUnit.mechOwner.torso.position : targetUnit.transform.position;
		}
		else if (targetStructure != null)
		{
			aimPoint.position = targetStructure.transform.position;
		}
		else
		{
			aimPoint.position = torso.position + transform.forward * 100f;
		}
		// Only yaw follows the aim point; pitch is left alone.
		torsoTwist.x = YawTo(transform, aimPoint.position);
	}

	// Degrees to turn t about its up axis to face p; negative is left.
	private static float YawTo(Transform t, Vector3 p)
	{
		// Works in t's local space with height dropped, so only the horizontal bearing counts:
		// local (10, 0, 10) gives 45, (-10, 5, 0) gives -90, straight behind gives 180.
		Vector3 l = t.InverseTransformPoint(p);
		l.y = 0f;
		return l.x < 0f ? -Vector3.Angle(Vector3.forward, l) : Vector3.Angle(Vector3.forward, l);
	}

	// Per-frame upkeep: falls and getting up, respawn countdown, heat, instability, steps, torso and camera.
	private void AnimUpdate()
	{
		float dt = Time.deltaTime;
		CustomAnimator.State pose = myAnimator.state;
		// A destroyed mech only counts down to respawn.
		if (state == State.Destroyed)
		{
			respawnTimer = Mathf.MoveTowards(respawnTimer, 0f, dt);
		}
		else if ((pose == CustomAnimator.State.FallenForward || pose == CustomAnimator.State.FallenBackward) && state == State.Normal)
		{
			// The animator reached a fallen pose on its own, so the mech state follows.
			state = State.Fallen;
		}
		else if ((pose == CustomAnimator.State.GetUpForward || pose == CustomAnimator.State.GetUpBackward) && myAnimator.customTimer >= 1f)
		{
			// One second into the get-up animation the mech stands; the setter's Motion case plays
			// the gyro sound.
			myAnimator.state = CustomAnimator.State.Idle;
			state = State.Normal;
		}

		// Heat and instability are worked out only on the machine that drives the mech.
		if (!remoteAIorOnlinePlayer)
		{
			// Tabletop heat for a 10 second turn: running 2, in the air 1 a jet; sinks take their cooling value.
			float gain = 0f;
			if (power)
			{
				// Running at full speed adds 2 per turn and flight adds maxjumpjets. With gain 2
				// and _heatsinkPower 1 heat rises by 0.1 × Main.heatMultiplier per second, one
				// tabletop point per 10 s; it never goes below 0.
				gain = mNode.absoluteSpeedNormalized * 2f + (mNode.airborne ? maxjumpjets : 0f);
			}
			heat = Mathf.Max(0f, heat + (gain - _heatsinkPower) * Main.heatMultiplier * 0.1f * dt);
			// Tabletop: shutdown from 26 heat, the top band at 30.
			forcedShutdown = heat >= 26f * Main.heatMultiplier;
			if (!forcedShutdown){forcedShutdownTimer = 0f;}
			heatLevelHighest = heat >= 30f * Main.heatMultiplier;

			float damage = 0f;
			// Armour damage is summed each frame, and only a rise adds to instability: 40 to 47
			// adds 7, while a drop just lowers the baseline.
			foreach (FloatPair f in variant.armor.Values){damage += f.damage;}
			instability += Mathf.Max(0f, damage - lastDamage);
			lastDamage = damage;
		}

		// Feet plant in turn while walking, a step about every 8 units; both stand planted at rest.
		float speed = mNode.speedForward + mNode.speedBackward;
		// Backward speed is negative, so the sum is negative when reversing.
		if (speed != 0f && !mNode.airborne)
		{
			// A step advances speed/8 of a phase unit per second, wrapped to [0, 2): phase 1.9 at
			// speed 16 and dt 0.1 becomes 0.1. C# % keeps the sign, so a negative phase from
			// reversing is shifted back up.
			stepPhase = (stepPhase + speed * dt * 0.125f) % 2f;
			if (stepPhase < 0f){stepPhase += 2f;}
			footR_stepDown = stepPhase - 1f;
			footL_stepDown = 1f - stepPhase;
		}
		else
		{
			// In the air both feet lift (1); standing, both plant (-1).
			footR_stepDown = mNode.airborne ? 1f : -1f;
			footL_stepDown = footR_stepDown;
		}
		// Planted feet keep the rotation taken when they touched down.
		if (footR_planted){rFoot.rotation = footR_plantedRot;}
		if (footL_planted){lFoot.rotation = footL_plantedRot;}

		// Only a powered, standing player mech not in leg auto-return takes twist input.
		if (controlMode == UnitEntity.ControlMode.Player && power && state == State.Normal && !_legAutoReturning)
		{
			InputAxes ia = Main.inputAxes;
			float rate = Main.appliedTorsoTwist * 6f * dt;
			float yaw = ia.twist * rate;
			float pitch = ia.pitch * rate;
			if (!torsoTwistLock)
			{
				// Mouse movement twists the torso unless the twist lock is on.
				yaw += ia.mouseAxis.x * Main.torsoTwistMouseSens * 0.1f;
				pitch += ia.mouseAxis.y * Main.torsoTwistMouseSens * 0.1f;
			}
			// Without twist input the yaw eases back to 0 at the stick rate when auto-return is
			// on.
			if (yaw == 0f && reader.quickSettings.torsoAutoReturn)
			{
				torsoTwist.x = Mathf.MoveTowards(torsoTwist.x, 0f, rate);
			}
			torsoTwist.x += yaw;
			torsoTwist.y += Main.invertY ? -pitch : pitch;
		}
		// The legs turn under the torso, which keeps facing the same way.
		if (_legAutoReturning)
		{
			// The twist drops toward 0 at 45 degrees per second and the body turns by the amount
			// removed: twist 30 with dt 0.1 leaves 25.5 and turns the body 4.5 degrees. The flag
			// ends at 0.
			float left = Mathf.MoveTowards(torsoTwist.x, 0f, 45f * dt);
			transform.rotation = transform.rotation * Quaternion.Euler(0f, torsoTwist.x - left, 0f);
			torsoTwist.x = left;
			_legAutoReturning = left != 0f;
		}
		// Pitch is negated because a positive Euler x in Unity tilts down.
		torso.localRotation = torsoRest * Quaternion.Euler(-torsoTwist.y, torsoTwist.x, 0f);

		Camera cam = Camera.main;
		if (controlMode == UnitEntity.ControlMode.Player && cam != null)
		{
			// Extra camera rotation eases back by a fraction dt each frame.
			extraCameraRotation = Quaternion.Slerp(extraCameraRotation, Quaternion.identity, dt);
			Quaternion view = torso.rotation * extraCameraRotation;
			Transform c = cam.transform;
			switch (cameraMode)
			{
				case CameraMode.Cockpit:
					c.position = (cockpit != null ? cockpit : torso).position;
					c.rotation = view;
					break;
				case CameraMode.ThirdSide:
					// Offset in view space: 8 right, 6 up, 30 back.
					c.position = torso.position + view * new Vector3(8f, 6f, -30f);
					c.rotation = view;
					break;
				case CameraMode.ThirdHigh:
					// 30 up and 40 back, looking at the torso.
					c.position = torso.position + view * new Vector3(0f, 30f, -40f);
					c.rotation = Quaternion.LookRotation(torso.position - c.position, Vector3.up);
					break;
				case CameraMode.Ejected:
					// The acceleration starts at 1 from the setter and grows by 2 per second; the
					// camera rises 10 × accel units per second, 30 after one second.
					camEjectAccel += dt * 2f;
					c.position = c.position + Vector3.up * (camEjectAccel * 10f * dt);
					c.rotation = Quaternion.LookRotation(torso.position - c.position, Vector3.up);
					break;
			}
		}
	}

	// Tabletop movement: walking MP = engine rating / tons, running 1.5x (2x with MASC); 1 MP is about 3 m/s.
	// A failed leg leaves 1 MP.
	private void UpdateEngineSpeed()
	{
		// No engine or a broken one gives rating 0 and no speed.
		int rating = variant.engine != null && variant.engine.functional ? variant.engine.engineRate : 0;
		// Walk MP is rounded down, with tonnage held at 1 or more: 300 rating at 75 tons gives 4,
		// run 6, top speeds 18 forward and -12 backward; MASC makes run 8, 24 forward.
		float walk = Mathf.FloorToInt(rating / Mathf.Max(variant.tonnage, 1f));
		float run = mascEngaged && variant.masc != null && variant.masc.functional ? walk * 2f : Mathf.CeilToInt(walk * 1.5f);
		if (!leftLegOK || !rightLegOK)
		{
			// A broken leg limits both walk and run to 1 MP, 3 forward and -3 backward.
			walk = Mathf.Min(walk, 1f);
			run = walk;
		}
		mNode.topForwardSpeed = run * 3f;
		mNode.topBackwardSpeed = -walk * 3f;
	}

	// Actions of the human at this machine; nobody else presses anything.
	private bool InputNeedButton(string action)
	{
		return controlMode == UnitEntity.ControlMode.Player && reader.inputs.actions[action].IsPressed();
	}

	private bool InputNeedButtonDown(string action)
	{
		return controlMode == UnitEntity.ControlMode.Player && reader.inputs.actions[action].WasPressedThisFrame();
	}

	private float InputNeedThrottle()
	{
		// Other mechs get 0; the player's axis is clamped to -1..1.
		return controlMode == UnitEntity.ControlMode.Player ? Mathf.Clamp(Main.inputAxes.upDown, -1f, 1f) : 0f;
	}

	private float InputNeedTurn()
	{
		return controlMode == UnitEntity.ControlMode.Player ? Mathf.Clamp(Main.inputAxes.leftRight, -1f, 1f) : 0f;
	}

	// Cruise at this speed until changed; instant skips the acceleration.
	private void ThrottleSetAuto(float speed, bool instant)
	{
		// The network flags follow the sign of the speed.
		mNode.speedTarget = speed;
		mNode.constantThrottle = true;
		net_fwdNeed = speed > 0f;
		net_bwdNeed = speed < 0f;
		if (instant)
		{
			// Instant splits the speed between the two components: -6 gives forward 0 and backward
			// -6.
			mNode.speedForward = Mathf.Max(speed, 0f);
			mNode.speedBackward = Mathf.Min(speed, 0f);
		}
	}

	// Walks to the first point, slowing for sharp turns; drops it within 10 units. Null at the end.
	private List<Vector3> FollowPath(MechNode node, List<Vector3> route)
	{
		// At most one reached point is dropped per call; the caller's list is changed in place.
		if (route.Count > 0 && Vector3.Distance(node.transform.position, route[0]) < 10f){route.RemoveAt(0);}
		if (route.Count == 0)
		{
			ResetAllMovementNeed();
			return null;
		}
		// Turn flags stay off within ±5 degrees; the turning stick grows to 1 at 45: a yaw of 20
		// sets rightNeed with stick 0.44.
		float yaw = YawTo(node.transform, route[0]);
		node.leftNeed = yaw < -5f;
		node.rightNeed = yaw > 5f;
		node.turningSpeedStick = Mathf.Clamp01(Mathf.Abs(yaw) / 45f);
		// Sharp turns over 45 degrees drop to 30% of top speed.
		ThrottleSetAuto(Mathf.Abs(yaw) < 45f ? node.topForwardSpeed : node.topForwardSpeed * 0.3f, false);
		return route;
	}

	private void ResetAllMovementNeed()
	{
		// Clears targets only; current forward and backward speeds are left as they are.
		mNode.leftNeed = false;
		mNode.rightNeed = false;
		mNode.speedTarget = 0f;
		mNode.constantThrottle = false;
		net_fwdNeed = false;
		net_bwdNeed = false;
	}

	private void StartLegAutoReturn()
	{
		// Starts only when the torso is twisted; AnimUpdate ends it at 0.
		_legAutoReturning = torsoTwist.x != 0f;
	}

	// Feeds the current weapon from its next working ammo bin ("<weapon> Ammo...").
	private bool NextAmmo()
	{
		Weapon w = currentWeapon;
		if (w == null){return false;}
		// Working bins named "<weapon name> Ammo..." count; fewer than two changes nothing.
		List<Critical> bins = criticals.FindAll(c => c.functional && c.blueprint.specificType == CriticalBlueprint.SpecificType.Ammo && c.blueprint.name.StartsWith(w.crit.blueprint.name + " Ammo"));
		if (bins.Count < 2){return false;}
		Critical bin;
		weaponAmmo.TryGetValue(w, out bin);
		// A weapon with no bin yet, or whose bin left the list, gets index -1 + 1 = first bin;
		// with 3 bins, bin 2 wraps to 0.
		weaponAmmo[w] = bins[(bins.IndexOf(bin) + 1) % bins.Count];
		return true;
	}

	private void NextWeaponOrGroup()
	{
		// Linked mode cycles single weapons by sorted key: keys 3, 7, 9 with 9 selected gives 3,
		// and an unknown current weapon gives the first key.
		if (fireMode == UnitEntity.FireMode.Linked)
		{
			List<int> keys = new List<int>(weapons.Keys);
			if (keys.Count == 0){return;}
			keys.Sort();
			Weapon w = weapons[keys[(keys.FindIndex(k => weapons[k] == currentWeapon) + 1) % keys.Count]];
			currentWeapon = w;
			NewWeaponSelect_Say(w);
		}
		else
		{
			List<Critical.Group> groups = new List<Critical.Group>();
			// Enum.GetValues lists values in ascending order, and 0 is left out.
			foreach (Critical.Group g in System.Enum.GetValues(typeof(Critical.Group)))
			{
				if (g != 0){groups.Add(g);}
			}
			Critical.Group next = groups.Find(g => g > weaponGroup);
			// The first group above the current one; past the last, Find returns 0 and selection
			// wraps to the first group.
			weaponGroup = next != 0 ? next : groups[0];
			// A pending group announcement is cancelled; a new one starts only for a powered
			// player with weapon voices on.
			if (changeGroupSay_rutine != null)
			{
				StopCoroutine(changeGroupSay_rutine);
				changeGroupSay_rutine = null;
			}
			if (controlMode == UnitEntity.ControlMode.Player && power && reader.quickSettings.bettyWeapons)
			{
				betty.Stop();
				changeGroupSay_rutine = StartCoroutine(ChangeGroup_Say(weaponGroup));
			}
		}
	}

	// Next enemy mech on radar, in the order of Main.mechs.
	private void EnemyMechTargetCycle()
	{
		// Destroyed mechs, friends and mechs off radar are left out; with none, the target is
		// cleared.
		List<Mech> enemies = reader.mechs.FindAll(m => m != this && m.state != State.Destroyed && iff.IsEnemy(m.iff) && CanSeeOnRadar(m.unit));
		if (enemies.Count == 0)
		{
			target = null;
			return;
		}
		// A target not in the list, a structure or a unit without a mech gives -1, so the first
		// enemy is picked; with 3 enemies, index 2 wraps to 0.
		int i = targetUnit != null ? enemies.IndexOf(targetUnit.mechOwner) : -1;
		target = enemies[(i + 1) % enemies.Count].unit;
	}

	// Working sensors see units out to 1500 units.
	public bool CanSeeOnRadar(UnitEntity u)
	{
		// The 1500-unit range is inclusive, and a null unit is never seen.
		return sensors && u != null && Vector3.Distance(transform.position, u.transform.position) <= 1500f;
	}

	private void Sound_Flush()
	{
		// Plays only when SetUp found the "coolant_flush" sound.
		if (flushSound != null)
		{
			AudioSource.PlayClipAtPoint(flushSound.clip, torso.position, reader.soundVolume);
		}
	}
}
