using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class Mech : MonoBehaviour
{
	//Chassis & team & role definition
	public static int ChasYear(Mech.Chassis id)
	{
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
			// Chassis not listed here count as year 3015.
			default: return 3015;
		}
	}

	public static bool CanIDMech(IFF team, Mech.Chassis mech, int year)
	{
		CriticalBlueprint.Tech tech = ChasTech(mech);

		if (team.teamType == IFF.TeamType.Clan) return true;
		if (team.shortName == "comstar") return true;
		// Clan designs stay unidentified for non-Clan teams up to and including year 3050; from
		// 3051 on they can be named. Clan teams and the team named "comstar" always can.
		if (tech == CriticalBlueprint.Tech.Clan && year > 3050) return true;
		if (tech == CriticalBlueprint.Tech.Sphere) return true;

		return false;
	}

	public static string ChassisDesignation(Mech.Chassis chassis, IFF team)
	{
		int year = Main.year;
		IFF.TeamType type = team.teamType;

		if (Mech.CanIDMech(team, chassis, year))
		{
			return Mech.ChassisLoreName(chassis, type);
		}
		else
		{
			if (chassis == Mech.Chassis.Madcat)
			{
				// An unidentified Madcat shows one of two partial names, picked at random on each
				// call, so the label can change between calls.
				if (Random.Range(0, 2) == 0)
				{
					return "MAD";
				}else{
					return "CAT";
				}
			}
			// Any other chassis the team cannot identify shows as unknown.
			return "???";
		}
	}
	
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
				// Only a mech in Motion keeps its torso collider; Fallen, GetUp and Destroyed all
				// turn it off.
				if (value != State.Motion)
				{
					torsoCollider.enabled = false;
				}else{
					torsoCollider.enabled = true;
				}

				switch (value)
				{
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
						bool doIt = false;

						//Legs are working?
						if (isLocalOrPlayer){
							// At least one working leg is enough: exactly one OK, or both OK. Only
							// with both legs gone is getting up refused.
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
							// The network get-up packet is sent even when the animator timer is
							// still under 1 second and no animation starts; the timer check for
							// local units happens above.
							if (doIt)
							{
								if (myAnimator.customTimer >= 1f)
								{
									if (myAnimator.state == CustomAnimator.State.FallenForward)
									{
										myAnimator.state = CustomAnimator.State.GetUpForward;
									}else if (myAnimator.state == CustomAnimator.State.FallenBackward)
									{
										myAnimator.state = CustomAnimator.State.GetUpBackward;
									}else{
										// Only a fallen-forward or fallen-backward pose has a
										// matching get-up animation; any other pose cancels the
										// change and the mech stays Fallen.
										value = _state;
									}
								}

								//Network sync get up order
								if (networkedLocalPlayer)
								{
									NetBenchPacket np = unit.Network_TriggerPacket(NetWrapper.DataType.GetUp, -2);
									netBench.SendReliableFile(np);
								}
							}else{
								// Broken legs or less than a second on the ground cancel the
								// get-up, so the state stays Fallen until a later attempt
								// succeeds.
								value = _state;
							}
						}
						break;
					}

					case State.Destroyed:
					{

						//Tells the local player that the mech he killed died.
						Mech localP =  Main.reader.playerMech;
						if (localP != null && iff.IsEnemy(localP.iff)){localP.betty.Play(betty.snd_targetDestroyed);}

						if (networkedLocalPlayer && controlMode == UnitEntity.ControlMode.Local)
						{
							UnitEntity killer = lastHit;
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
							// Only the networked local player gets a respawn countdown, in
							// seconds.
							respawnTimer = 5f;
						}

						//Leaping fire effect
						GameObject fx0 = ParticleMachine.QuickFire(30f);
						fx0.transform.SetParent(cockpit, false);
						fx0.transform.localPosition = Vector3.zero;
						// The fire is parented to the cockpit first so its local position becomes
						// the cockpit origin, then moved under the torso mesh; the second
						// SetParent keeps the world position.
						fx0.transform.SetParent(torsoPolygons);

						//Mech animation update
						if (state != State.Fallen) {myAnimator.state = CustomAnimator.State.Collapsed;}
						if (cameraMode == CameraMode.Cockpit)
						{
							if (iff.teamType != IFF.TeamType.Clan)
							{
								cameraMode = CameraMode.Ejected;
							}else{
								//Clanner inside won't be ejected.
								cameraMode = CameraMode.ThirdSide;
							}
						}

						//Sound effect
						if (sound_destroyed != null)
						{
							AudioSource.PlayClipAtPoint(sound_destroyed.clip, torso.position, reader.soundVolume);
						}

						//Bang
						if (networkedLocalPlayer)
						{
							NetBenchPacket np = unit.Network_TriggerPacket(NetWrapper.DataType.Destroyed, -2);
							netBench.SendReliableFile(np);

							NetBenchClient client = null;
							// If this client has no entry in the client table, the defeat counters
							// are left unchanged.
							reader.network.clients.TryGetValue(reader.network.myClientID, out client);
							if (client != null)
							{
								reader.netBenchWrapper.SetMyDefeats(client.customInt2 + 1);
								reader.netBenchWrapper.SetMyDefeatsLocal(client.customInt6 + 1);
							}
						}else if (remoteAIorOnlinePlayer)
						{
							UnitEntity killer = lastHit;
							if (killer != null)
							{
								// A self-kill on a remote unit gives the local player no score.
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
			// The assignment runs even when the value is unchanged or was reset inside the switch;
			// cases that set value back to _state leave the state as it was.
			_state = value;
		}
	}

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
					// A foot plants only on the change from a value of zero or more to a negative
					// one; staying negative does not replay the sound or re-read the rotation.
					if (_footR_stepDown >= 0)
					{
						if (!footR_planted)
						{
							footR_planted = true;
							if (footTestSound != null)
							{
								AudioSource.PlayClipAtPoint(footTestSound.clip, rFoot.position, reader.soundVolume * 0.5f);
							}
							// The planted rotation keeps the foot's forward direction but uses the
							// ground slope as up, so the foot lies flat on the slope.
							footR_plantedRot = Quaternion.LookRotation(rFoot.forward, mNode.slopeNormal);
						}
					}
				}else{
					// The foot lifts again as soon as the value goes back to zero or above.
					if (_footR_stepDown < 0 && footR_planted)
					{
						footR_planted = false;
					}
				}
			}
			_footR_stepDown = value;
		}
	}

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

	public UnitEntity.ControlMode controlMode
	{
		get{return unit.controlMode;}
		set{unit.controlMode = value;}
	}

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
				// Without a cockpit transform the mesh switching and the eject effect are skipped,
				// but the head-light flare below still updates.
				if (cockpit != null)
				{
					if (value == CameraMode.Cockpit)
					{
						cockpit.gameObject.SetActive(true);
						// In cockpit view the local player's own torso mesh is hidden so it does
						// not block the camera; every other view shows it again.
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
						GameObject ps = ParticleMachine.QuickMissileTrail();
						ps.transform.SetParent(Camera.main.transform);
						ps.transform.localPosition = Vector3.down;
						// The eject trail is parented to the main camera and removed after 10
						// seconds.
						GameObject.Destroy(ps, 10f);
					}
				}

				// Remote mechs drop their head-light flare when leaving cockpit view and get it
				// back when entering it.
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
					// Locking the torso remembers the mouse position; unlocking puts the mouse and
					// the reticle back there, so the aim does not jump.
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

	private string chassisCodename
	{
		get
		{
			if (_chassisCodename == null)
			{
				// Built once and cached, since the chassis is not expected to change for this
				// mech.
				_chassisCodename = chassis.ToString().ToLowerInvariant();
			}
			return _chassisCodename;
		}
	}
	
	public Transform aimPoint{get{return unit.aimPoint;}}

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
				int num = -1;
				// If the same weapon is stored under several keys, the last matching key is sent.
				// A weapon not in the table sends nothing, yet is still selected locally.
				foreach (KeyValuePair<int, Weapon> w in weapons)
				{
					if (w.Value == value){num = w.Key;}
				}

				if (num != -1)
				{	
					NetBenchPacket np = unit.Network_IntPacket(NetWrapper.DataType.WeapSelect, num);
					netBench.SendReliableFile(np);
				}
			}
			variant.currentWeapon = value;
		}
	}

	private void NewWeaponSelect_Say(Weapon newG)
	{
		if (controlMode == UnitEntity.ControlMode.Local && power && state != State.Destroyed)
		{
			// Any running announcement is cut off first, so fast switching only voices the last
			// chosen weapon.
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
				changeWeaponSay_rutine = StartCoroutine(ChangeWeapon_Say(newG));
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

	private IEnumerator ChangeGroup_Say(Critical.Group newG)
	{
		yield return new WaitForSeconds(0.25f);

		int num = 0;
		List<ZSound> betties = new List<ZSound>();
		foreach (Weapon w in weapons.Values)
		{
			if ((w.crit.group & newG) != 0 && w.crit.bettySound != null)
			{
				// A sound is only queued when it differs from the last one spoken, so runs of
				// weapons with the same callout say it once.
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
			// Every sound after the first is passed true, so the callouts play one after another
			// instead of cutting each other off.
			betty.Play(b, 0, num > 0);
			num++;
		}

		changeGroupSay_rutine = null;
		yield return null;
	}

	private IEnumerator ChangeWeapon_Say(Weapon w)
	{
		yield return new WaitForSeconds(0.25f);

		// The same weapon sound is not repeated twice in a row.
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
	
	public static Dictionary<Chassis, ZMechDFN> mechDefinitions
	{
		get
		{
			if (_mechDefinitions == null){_mechDefinitions = new Dictionary<Chassis, ZMechDFN>();}
			return _mechDefinitions;
		}
	}
	
	public static ZMechDFN GetMechDFN(Chassis chassis)
	{	
		ZMechDFN m = null;
		// A chassis with no matching definition file is cached as null, so later calls return null
		// without searching again.
		if (!mechDefinitions.TryGetValue(chassis, out m))
		{
			string chassisCodename = chassis.ToString().ToLowerInvariant();
			
			var thingy = Main.reader.rawMainReaderData;
			// PM chassis read their definitions from the PM data set; all others read from the
			// main one.
			if (ChassisFromGame(chassis) == ChassisGame.PM)
			{
				thingy = Main.reader.PMMainReaderData;
			}	
			
			foreach (Mech3AxInterop.Wrapper.RawDataBlock d in thingy)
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
			// An unknown source game loads nothing and returns null.
			default:
				return null;
		}

		//The head node stays hidden on the model
		if (model != null)
		{
			Transform headNode = Main.FindByName(model.transform, "head");
			if (headNode != null)
			{
				headNode.gameObject.SetActive(false);
			}
		}
		return model;
	}

	public static GameObject MechModel(Chassis chas, int skin = 0)
	{
		return MechModel(chas.ToString().ToLowerInvariant(), ChassisFromGame(chas), skin);
	}

	private void Start()
	{
		SetUp();
	}

	public Transform rFoot;
}
