/*
 * Models one mech loadout: its chassis, its list of Critical components, internal structure and
 * armor points for each section, actuator lookups, weapons, and a link to the unit that uses it in
 * play. Getters for key systems such as life support, sensors, cockpit, armor type, C3 and active
 * probe cache one Critical each. A cached Critical is dropped when it belongs to another variant,
 * and FetchBasics then scans the criticals list again. The constructor looks up the chassis
 * definition and sets internals for all eight sections; it can also install a default set of
 * criticals and spread eight tons of armor. Damage enters through AddArmor_Damage: armor absorbs
 * first, the rest goes to internals or spills into neighbouring locations, and dice rolls decide
 * random critical hits. Destroyed sections are stripped through PartCriticalStrip and PartBlowOff.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// A plain class rather than a component; most of its collections are created lazily on first read,
/// so their getters never return null.
/// </summary>
public class Variant
{
    public string name;
    public string filename;
    public string description;
    public int skin;
    public bool readOnly;
    /// <summary>
    /// Set to true by CheckModifiedML, and only when the mech lab diagram is showing this variant;
    /// nothing in this class sets it back to false.
    /// </summary>
    public bool modified;
    /// <summary>
    /// PartBlownOff reads these four limb flags and PartBlowOff sets them. They are cleared
    /// whenever mechUser is assigned a different mech.
    /// </summary>
    public bool armLblownOff;
    public bool armRblownOff;
    public bool legRblownOff;
    public bool legLblownOff;
    /// <summary>
    /// Assigned only once, by the first non-null value given to the user setter; later assignments
    /// only raise _fetchBasics.
    /// </summary>
    private UnitEntity _user;
    public ZMechDFN mechDefinition;
    public Mech.Chassis chassis;
    private Critical _lifeSupport;
    private Critical _sensors;
    private Critical _cockpit;
    /// <summary>
    /// The ModularArmor critical found by FetchBasics; CurrentArmorType scans for the same kind of
    /// critical without using this cache.
    /// </summary>
    private Critical _armorType;
    private Critical _c3Slave;
    private Critical _c3Master;
    /// <summary>
    /// Created on demand by c3MasterComs and c3SlaveComs when the matching C3 critical is
    /// functional and a mech is using this variant.
    /// </summary>
    private C3Coms _c3MasterComs;
    private C3Coms _c3SlaveComs;

    private Critical _activeProbe;
    /// <summary>
    /// FetchBasics does not fill this field; only the engine setter does, and the getter returns
    /// null once the engine belongs to another variant.
    /// </summary>
    private Critical _engine;
    public Critical gyro;
    public Critical masc;


    /// <summary>
    /// One dictionary per limb, keyed by blueprint id, so each limb holds at most one actuator per
    /// blueprint. They are created by the actuatorsXX getters and rebuilt by ActuatorsReset.
    /// </summary>
    private Dictionary<int, Critical> _actuatorsLA;
    private Dictionary<int, Critical> _actuatorsRA;
    private Dictionary<int, Critical> _actuatorsLL;
    private Dictionary<int, Critical> _actuatorsRL;

    private Dictionary<int, Weapon> _weapons;
    private Weapon _currentWeapon;

    private int _tonnage;
    /// <summary>
    /// Becomes true once tonnage has been computed from a non-null mechDefinition; after that the
    /// cached value is returned even if the definition changes.
    /// </summary>
    private bool _tonnageSet;

    internal Critical targetingComputer;

    /// <summary>
    /// Remaining weight allowance. For example, a tonnage of 50 with a usedWeight of 47.5 leaves
    /// 2.5.
    /// </summary>
    public float availWeight
    {
        get
        {
            return tonnage - usedWeight;
        }
    }
    /// <summary>
    /// Sums critical weights with three exceptions. Only the first ModularInternal critical is
    /// counted. ModularArmor criticals are skipped because armorTons is added at the end. Heat
    /// sinks flagged as engine-stored or foulEngineHeatSink add nothing.
    /// </summary>
    public float usedWeight
    {
        get
        {
            float f = 0;
            bool internalCounted = false;
            foreach (Critical c in criticals)
            {
                switch (c.blueprint.specificType)
                {
                    case CriticalBlueprint.SpecificType.ModularInternal:
                        // A second or later ModularInternal critical reaches this point and is
                        // skipped, so internal structure weight is counted once.
                        if (internalCounted)
                        {
                            continue;
                        }
                        f += c.weight;
                        internalCounted = true;
                        break;
                    case CriticalBlueprint.SpecificType.ModularArmor:
                        continue; //armorTons accounts for this
                    default:
                        // Heat sinks held by the engine carry no weight of their own here; every
                        // other critical adds its weight.
                        if (!(c.engineStoredHeatsink || c.foulEngineHeatSink))
                        {
                            f += c.weight;
                        }
                        break;
                }
            }
            f += armorTons;

            return f;
        }
    }

    /// <summary>
    /// Only the four limbs can be blown off; any other part, such as a torso or the head, always
    /// reports false.
    /// </summary>
    public bool PartBlownOff(Critical.MechPart p)
    {
        switch (p)
        {
            case Critical.MechPart.ArmL:
                return armLblownOff;
            case Critical.MechPart.ArmR:
                return armRblownOff;
            case Critical.MechPart.LegL:
                return legLblownOff;
            case Critical.MechPart.LegR:
                return legRblownOff;
        }

        return false;
    }
    /// <summary>
    /// Does nothing unless a mech uses this variant. For arms it spawns a shockwave, plays the
    /// limb-loss sound, spawns debris, removes the limb's colliders and hides the arm object. For
    /// legs it only sets the flag, so changed stays false and no packet is sent.
    /// </summary>
    public void PartBlowOff(Critical.MechPart p)
    {
        if (mechUser != null)
        {
            bool changed = false;
            switch (p)
            {
                case Critical.MechPart.ArmL:
                    if (!armLblownOff)
                    {
                        // Effects are placed at the arm's world position before the arm object is
                        // deactivated.
                        GameObject shockWave = ParticleMachine.QuickShockwave1(true);
                        shockWave.transform.position = mechUser.larm.position;
                        AudioSource.PlayClipAtPoint(ParticleMachine.snd_limbLoss.clip, shockWave.transform.position, Main.reader.soundVolume);
                        GameObject chunk = ParticleMachine.QuickChunky1(true);
                        chunk.transform.position = mechUser.larm.position;
                        mechUser.unitColliderManager.RemovePart(p);
                        mechUser.larm.gameObject.SetActive(false);
                        changed = true;
                        armLblownOff = true;
                    }
                    break;
                case Critical.MechPart.ArmR:
                    if (!armRblownOff)
                    {
                        GameObject shockWave = ParticleMachine.QuickShockwave1(true);
                        shockWave.transform.position = mechUser.rarm.position;
                        AudioSource.PlayClipAtPoint(ParticleMachine.snd_limbLoss.clip, shockWave.transform.position, Main.reader.soundVolume);
                        GameObject chunk = ParticleMachine.QuickChunky1(true);
                        chunk.transform.position = mechUser.rarm.position;
                        mechUser.unitColliderManager.RemovePart(p);
                        mechUser.rarm.gameObject.SetActive(false);
                        changed = true;
                        armRblownOff = true;
                    }
                    break;
                case Critical.MechPart.LegL:
                    if (!legLblownOff)
                    {
                        legLblownOff = true;
                    }
                    break;
                case Critical.MechPart.LegR:
                    if (!legRblownOff)
                    {
                        legRblownOff = true;
                    }
                    break;
            }
            // Only arm losses set changed. Only the local networked player's mech reports the
            // loss, so remote copies do not echo it back.
            if (changed)
            {
                if (mechUser.networkedLocalPlayer)
                {
                    // The lost part is sent as its integer enum value in a reliable packet.
                    NetBenchPacket packetLimbLoss = mechUser.unit.Network_IntPacket(NetWrapper.DataType.LimbLoss, (int)p, -2);
                    mechUser.netBench.SendReliableFile(packetLimbLoss, 1);
                }
            }
        }
    }
    /// <summary>
    /// A new value always marks the basics for a rescan, but _user itself is replaced only while it
    /// is still null.
    /// </summary>
    public UnitEntity user
    {
        get
        {
            return _user;
        }
        set
        {
            if (value != _user)
            {
                _fetchBasics = true;
                // Once a user is set it stays; switching to another unit must not rebind this
                // variant.
                if (_user == null) //first time definining user
                {
                    _user = value;
                }
            }
        }
    }
    /// <summary>
    /// Derived from the user's mechOwner. The setter does not store the mech itself; it resets the
    /// limb flags and, if no mech was known yet, binds the user to the mech's unit.
    /// </summary>
    public Mech mechUser
    {
        get
        {
            if (user != null)
            {
                return user.mechOwner;

            }
            return null;
        }
        set
        {
            if (value != mechUser)
            {
                // Any change of mech starts the new owner with all limbs attached.
                this.armLblownOff = false;
                this.armRblownOff = false;
                this.legLblownOff = false;
                this.legRblownOff = false;

                if (mechUser == null && value != null)
                {
                    user = value.unit;
                }
            }
        }
    }

    /// <summary>
    /// Works like mechUser but keeps no limb flags; it binds the user to the vehicle's unit only if
    /// no vehicle was known yet.
    /// </summary>
    public Vehicle vehicleUser
    {
        get
        {
            if (user != null)
            {
                return user.vehicleOwner;
            }
            return null;
        }
        set
        {
            if (value != vehicleUser)
            {
                if (vehicleUser == null && value != null)
                {
                    user = value.unit;
                }
            }
        }
    }
    /// <summary>
    /// Recomputed on every read from chassis and definition, unlike tonnage, which is rounded and
    /// cached.
    /// </summary>
    public float mechWeight
    {
        get
        {
            return Mech.TonnageFromDFN(chassis, mechDefinition);
        }
    }
    /// <summary>
    /// The engine rating divided by mech weight, rounded down. For example, 250 / 50 gives 5, and
    /// 250 / 55 = 4.54 gives 4. Without an engine the result is 0.
    /// </summary>
    public int maxAllowedJumpJets
    {
        get
        {
            if (engine != null)
            {
                return Mathf.FloorToInt(engine.engineRate / mechWeight);

            }
            return 0;
        }
    }
    /// <summary>
    /// Counts only functional jump jet criticals, so damaged jets lower the count.
    /// </summary>
    public int jumpjetCount
    {
        get
        {
            int jj = 0;
            foreach (Critical c in criticals)
            {
                if (c.blueprint.specificType == CriticalBlueprint.SpecificType.JumpJet && c.functional)
                {
                    jj++;
                }
            }
            return jj;
        }
    }
    /// <summary>
    /// The cache is discarded when the critical now belongs to another variant. That also sets
    /// _fetchBasics so the next FetchBasics really rescans. The setter stores the value without
    /// checking who owns it.
    /// </summary>
    public Critical lifeSupport
    {
        get
        {
            if (_lifeSupport != null && _lifeSupport.ownerVariant != this)
            {
                _lifeSupport = null;
                _fetchBasics = true;
            }
            if (_lifeSupport == null)
            {
                FetchBasics();
            }
            return _lifeSupport;
        }
        set
        {
            if (_lifeSupport != value)
            {
                _lifeSupport = value;
            }
        }
    }
    /// <summary>
    /// Follows the same cache-check-then-rescan pattern as lifeSupport.
    /// </summary>
    public Critical sensors
    {
        get
        {
            if (_sensors != null && _sensors.ownerVariant != this)
            {
                _sensors = null;
                _fetchBasics = true;
            }
            if (_sensors == null)
            {
                FetchBasics();
            }
            return _sensors;
        }
    }
    public Critical cockpit
    {
        get
        {
            if (_cockpit != null && _cockpit.ownerVariant != this)
            {
                _cockpit = null;
                _fetchBasics = true;
            }
            if (_cockpit == null)
            {
                FetchBasics();
            }
            return _cockpit;
        }
    }
    /// <summary>
    /// Holds the ModularArmor critical; it may be null when no armor critical has been installed.
    /// </summary>
    public Critical armorType
    {
        get
        {
            if (_armorType != null && _armorType.ownerVariant != this)
            {
                _armorType = null;
                _fetchBasics = true;
            }
            if (_armorType == null)
            {
                FetchBasics();
            }
            return _armorType;
        }
    }
    /// <summary>
    /// Gates FetchBasics. It starts true and is cleared only after a scan while a mech is using
    /// this variant, so an unused variant rescans each time a cache is empty. The user setter and
    /// the lifeSupport, sensors, cockpit and armorType getters set it again.
    /// </summary>
    private bool _fetchBasics = true;
    /// <summary>
    /// Scans criticals owned by this variant and fills the caches for life support, sensors, active
    /// probe, cockpit, armor, C3 slave and C3 master. If several criticals share a type, the last
    /// one in the list wins. It never clears a cache, and several listed types, such as actuators
    /// and heat sinks, are ignored.
    /// </summary>
    private void FetchBasics()
    {
        if (_fetchBasics)
        {
            foreach (Critical c in criticals)
            {
                if (c.ownerVariant == this)
                {
                    switch (c.blueprint.specificType)
                    {
                        case CriticalBlueprint.SpecificType.Actuator:
                            break;
                        case CriticalBlueprint.SpecificType.LifeSupport:
                            this._lifeSupport = c;
                            break;
                        case CriticalBlueprint.SpecificType.Sensor:
                            this._sensors = c;
                            break;
                        case CriticalBlueprint.SpecificType.BAP:
                            this._activeProbe = c;
                            break;
                        case CriticalBlueprint.SpecificType.Cockpit:
                            this._cockpit = c;
                            break;
                        case CriticalBlueprint.SpecificType.JumpJet:
                            break;
                        case CriticalBlueprint.SpecificType.HeatSink:
                            break;
                        case CriticalBlueprint.SpecificType.ModularArmor:
                            this._armorType = c;
                            break;
                        case CriticalBlueprint.SpecificType.C3Slave:
                            this._c3Slave = c;
                            break;
                        case CriticalBlueprint.SpecificType.C3Master:
                            this._c3Master = c;
                            break;
                        case CriticalBlueprint.SpecificType.TargetingComputer:
                            break;
                        case CriticalBlueprint.SpecificType.ECM:
                            break;
                        default:
                            break;
                    }
                }
            }
            // Without a mech, the flag stays true so later lookups keep rescanning as criticals
            // are added during building.
            if (mechUser != null)
            {
                _fetchBasics = false;
            }
        }
    }

    /// <summary>
    /// Unlike lifeSupport, dropping a foreign critical here does not set _fetchBasics. If the flag
    /// is already false, FetchBasics returns at once and this getter returns null.
    /// </summary>
    public Critical c3Slave
    {
        get
        {
            if (_c3Slave != null && _c3Slave.ownerVariant != this)
            {
                _c3Slave = null;
            }
            if (_c3Slave == null)
            {
                FetchBasics();
            }
            return _c3Slave;
        }
    }
    public Critical c3Master
    {
        get
        {
            if (_c3Master != null && _c3Master.ownerVariant != this)
            {
                _c3Master = null;
            }
            if (_c3Master == null)
            {
                FetchBasics();
            }
            return _c3Master;
        }
    }
    /// <summary>
    /// Creates a new GameObject holding a C3Coms component the first time the master critical is
    /// present and functional and a mech is using this variant. It destroys that object once the
    /// master critical is gone. A critical that is present but no longer functional keeps the
    /// existing object.
    /// </summary>
    public C3Coms c3MasterComs
    {
        get
        {
            // Reading c3Master first runs its ownership check and rescan, so the null test below
            // sees the current critical.
            Critical c3m = c3Master;
            if (_c3MasterComs == null)
            {
                if (c3m != null && c3m.functional && mechUser != null)
                {
                    _c3MasterComs = new GameObject().AddComponent<C3Coms>();
                    _c3MasterComs.owner = c3m;
                    _c3MasterComs.c3Type = C3Coms.C3Type.Master;
                }
            }
            else
            {
                if (c3m == null)
                {
                    Object.Destroy(_c3MasterComs.gameObject);
                    _c3MasterComs = null;
                }
            }
            return this._c3MasterComs;
        }
    }
    /// <summary>
    /// Mirrors c3MasterComs for the slave critical, creating a slave-type C3Coms.
    /// </summary>
    public C3Coms c3SlaveComs
    {
        get
        {
            Critical c3s = c3Slave;
            if (_c3SlaveComs == null)
            {
                if (c3s != null && c3s.functional && mechUser != null)
                {
                    _c3SlaveComs = new GameObject().AddComponent<C3Coms>();
                    _c3SlaveComs.owner = c3s;
                    _c3SlaveComs.c3Type = C3Coms.C3Type.Slave;
                }
            }
            else
            {
                if (c3s == null)
                {
                    Object.Destroy(_c3SlaveComs.gameObject);
                    _c3SlaveComs = null;
                }
            }
            return this._c3SlaveComs;
        }
    }

    /// <summary>
    /// Marks the variant as modified only when it is the variant shown in the mech lab diagram.
    /// Each null check lets it run safely when the UI or mech lab does not exist.
    /// </summary>
    internal void CheckModifiedML()
    {
        if (!modified)
        {
            if (MainUI.mainUI != null)
            {
                if (MainUI.mainUI.mechLab != null)
                {
                    if (MainUI.mainUI.mechLab.diagram.variant == this)
                    {
                        modified = true;
                    }
                }
            }
        }
    }
    public Critical activeProbe
    {
        get
        {
            if (_activeProbe != null && _activeProbe.ownerVariant != this)
            {
                _activeProbe = null;
            }
            if (_activeProbe == null)
            {
                FetchBasics();
            }
            return _activeProbe;
        }
    }
    /// <summary>
    /// Returns null for an engine now owned by another variant, without any rescan; the engine must
    /// be assigned again through the setter.
    /// </summary>
    public Critical engine
    {
        get
        {
            if (_engine != null && _engine.ownerVariant != this)
            {
                _engine = null;
            }
            return _engine;
        }
        set
        {
            if (_engine != value)
            {
                _engine = value;
            }
        }
    }

    /// <summary>
    /// Drops all four limb dictionaries and refills them from every actuator critical. The
    /// actuatorsXX getters recreate empty dictionaries as AddActuatorToLists reaches them.
    /// </summary>
    public void ActuatorsReset()
    {
        _actuatorsLA = null;
        _actuatorsRA = null;
        _actuatorsLL = null;
        _actuatorsRL = null;
        foreach (Critical c in criticals)
        {
            if (c.blueprint.specificType == CriticalBlueprint.SpecificType.Actuator)
            {
                AddActuatorToLists(c);
            }
        }
    }

    /// <summary>
    /// Removes by blueprint id, so whichever critical is stored under that id goes, even if it is a
    /// different instance from crit. A null dictionary or a null critical is ignored.
    /// </summary>
    public static void RemoveFromDictionary(Critical crit, Dictionary<int, Critical> dict)
    {
        if (dict != null)
        {
            if (crit != null)
            {
                if (dict.ContainsKey(crit.blueprint.id))
                {
                    dict.Remove(crit.blueprint.id);
                }
            }
        }
    }

    /// <summary>
    /// Tries all four limb dictionaries, because the caller need not know which one holds the
    /// actuator.
    /// </summary>
    public void RemoveActuatorFromLists(Critical actuator)
    {
        if (actuator != null)
        {
            if (actuator.blueprint.specificType == CriticalBlueprint.SpecificType.Actuator)
            {
                RemoveFromDictionary(actuator, actuatorsLA);
                RemoveFromDictionary(actuator, actuatorsRA);
                RemoveFromDictionary(actuator, actuatorsLL);
                RemoveFromDictionary(actuator, actuatorsRL);
            }
        }
    }
    /// <summary>
    /// Chooses one dictionary by testing the mechPart flags in the order LegL, LegR, ArmL, ArmR.
    /// For example, a part carrying both LegL and ArmL bits goes to the left leg list. An id
    /// already present keeps its first critical, and non-limb parts are not added.
    /// </summary>
    public void AddActuatorToLists(Critical actuator)
    {
        if (actuator != null)
        {
            if (actuator.blueprint.specificType == CriticalBlueprint.SpecificType.Actuator)
            {
                Dictionary<int, Critical> toAdd = null;
                if ((actuator.mechPart & Critical.MechPart.LegL) != 0)
                {
                    toAdd = actuatorsLL;
                }
                else if ((actuator.mechPart & Critical.MechPart.LegR) != 0)
                {
                    toAdd = actuatorsRL;
                }
                else if ((actuator.mechPart & Critical.MechPart.ArmL) != 0)
                {
                    toAdd = actuatorsLA;
                }
                else if ((actuator.mechPart & Critical.MechPart.ArmR) != 0)
                {
                    toAdd = actuatorsRA;
                }
                if (toAdd != null)
                {
                    if (!toAdd.ContainsKey(actuator.blueprint.id))
                    {
                        toAdd.Add(actuator.blueprint.id, actuator);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Searches the left arm, right arm, left leg and right leg dictionaries in that order and
    /// returns the first one that holds the blueprint id. It returns null for a null blueprint or
    /// an unknown id.
    /// </summary>
    public Dictionary<int, Critical> GetActuatorListFromBP(CriticalBlueprint cr)
    {
        if (cr != null)
        {
            Critical fCri = null;
            actuatorsLA.TryGetValue(cr.id, out fCri);
            if (fCri != null)
            {
                return actuatorsLA;
            }
            else
            {
                actuatorsRA.TryGetValue(cr.id, out fCri);
                if (fCri != null)
                {
                    return actuatorsRA;
                }
                else
                {
                    actuatorsLL.TryGetValue(cr.id, out fCri);
                    if (fCri != null)
                    {
                        return actuatorsLL;
                    }
                    else
                    {
                        actuatorsRL.TryGetValue(cr.id, out fCri);
                        if (fCri != null)
                        {
                            return actuatorsRL;
                        }
                        else
                        {
                            return null;
                        }
                    }
                }
            }
        }
        return null;
    }
    /// <summary>
    /// Lazily created, so callers and ActuatorsReset can always treat it as non-null.
    /// </summary>
    public Dictionary<int, Critical> actuatorsLA
    {
        get
        {
            if (_actuatorsLA == null)
            {
                _actuatorsLA = new Dictionary<int, Critical>();
            }
            return _actuatorsLA;
        }
    }
    public Dictionary<int, Critical> actuatorsRA
    {
        get
        {
            if (_actuatorsRA == null)
            {
                _actuatorsRA = new Dictionary<int, Critical>();
            }
            return _actuatorsRA;
        }
    }
    public Dictionary<int, Critical> actuatorsLL
    {
        get
        {
            if (_actuatorsLL == null)
            {
                _actuatorsLL = new Dictionary<int, Critical>();
            }
            return _actuatorsLL;
        }
    }
    public Dictionary<int, Critical> actuatorsRL
    {
        get
        {
            if (_actuatorsRL == null)
            {
                _actuatorsRL = new Dictionary<int, Critical>();
            }
            return _actuatorsRL;
        }
    }
    /// <summary>
    /// Counts functional actuators in one leg's dictionary; any non-leg part returns 0. While
    /// iterating, it also fills the mech's hip actuator references for either side that is still
    /// unset.
    /// </summary>
    public int WorkingLegActuators(Critical.MechPart part)
    {
        Dictionary<int, Critical> actuators = null;
        switch (part)
        {
            case Critical.MechPart.LegL:
                actuators = actuatorsLL;
                break;
            case Critical.MechPart.LegR:
                actuators = actuatorsRL;
                break;
        }
        if (actuators != null)
        {
            int working = 0;
            foreach (KeyValuePair<int, Critical> v in actuators)
            {
                if (mechUser != null)
                {
                    if (mechUser.hipActuatorL == null)
                    {
                        // A hip actuator is recognised by " Hip ", with spaces, in its blueprint
                        // name and by the side bit in its mechPart.
                        if (v.Value.blueprint.name.Contains(" Hip "))
                        {
                            if ((v.Value.mechPart & Critical.MechPart.LegL) != 0)
                            {
                                mechUser.hipActuatorL = v.Value;
                            }
                        }
                    }
                    if (mechUser.hipActuatorR == null)
                    {
                        if (v.Value.blueprint.name.Contains(" Hip "))
                        {
                            if ((v.Value.mechPart & Critical.MechPart.LegR) != 0)
                            {
                                mechUser.hipActuatorR = v.Value;
                            }
                        }
                    }
                }
                if (v.Value.functional)
                {
                    working++;
                }
            }
            return working;
        }
        return 0;
    }
    
    
    /// <summary>
    /// Each ModularInternal critical adds min(1, critsAny). A blueprint with critsAny 14 adds 1,
    /// and one with critsAny 0 adds 0.
    /// </summary>
    public int internalCriticalCount
    {
        get
        {
            int icc = 0;
            foreach (Critical c in criticals)
            {
                if (c.blueprint.specificType == CriticalBlueprint.SpecificType.ModularInternal)
                {
                    icc += Mathf.Min(1, c.blueprint.critsAny);
                }
            }
            return icc;
        }
    }
    /// <summary>
    /// Uses the same per-critical cap of 1 as internalCriticalCount, but for ModularArmor
    /// criticals.
    /// </summary>
    public int armorCriticalCount
    {
        get
        {
            int count = 0;
            foreach (Critical c in criticals)
            {
                if (c.blueprint.specificType == CriticalBlueprint.SpecificType.ModularArmor)
                {
                    count += Mathf.Min(1, c.blueprint.critsAny);
                }
            }
            return count;
        }
    }



    /// <summary>
    /// True as soon as any section uses more slots than its default space. Each section's budget
    /// starts at DefaultCriticalSpace, and each critical's use on that section is subtracted. For
    /// example, an arm with 12 slots and criticals using 8 and 5 goes 12, 4, -1 and returns true.
    /// </summary>
    public bool irregularCriticals
    {
        get
        {
            
            int critHeadLeft = Critical.DefaultCriticalSpace(Critical.MechPart.Head);
            // Torsos and arms pass this variant when asking for their default space, while the
            // head and legs do not, so only those four budgets can depend on the loadout.
            int critTorsoCLeft = Critical.DefaultCriticalSpace(Critical.MechPart.TorsoC, this);
            int critTorsoLLeft = Critical.DefaultCriticalSpace(Critical.MechPart.TorsoL, this);
            int critTorsoRLeft = Critical.DefaultCriticalSpace(Critical.MechPart.TorsoR, this);
            int critArmRLeft = Critical.DefaultCriticalSpace(Critical.MechPart.ArmR, this);
            int critArmLLeft = Critical.DefaultCriticalSpace(Critical.MechPart.ArmL, this);
            int critLegLLeft = Critical.DefaultCriticalSpace(Critical.MechPart.LegL);
            int critLegRLeft = Critical.DefaultCriticalSpace(Critical.MechPart.LegR);
            foreach (Critical c in this.criticals)
            {
                if ((c.mechPart & Critical.MechPart.Head) != 0)
                {
                    critHeadLeft -= c.CriticalsUsedOnPart(Critical.MechPart.Head);
                    if (critHeadLeft < 0)
                        { return true; }
                }
                if ((c.mechPart & Critical.MechPart.TorsoC) != 0)
                {
                    critTorsoCLeft -= c.CriticalsUsedOnPart(Critical.MechPart.TorsoC);
                    if (critTorsoCLeft < 0)
                    { return true; }
                }
                if ((c.mechPart & Critical.MechPart.TorsoL) != 0)
                {
                    // In side torsos and arms, a single critical counts for at most 10 slots
                    // against the budget.
                    critTorsoLLeft -= Mathf.Min(10, c.CriticalsUsedOnPart(Critical.MechPart.TorsoL));
                    if (critTorsoLLeft < 0)
                    { return true; }
                }
                if ((c.mechPart & Critical.MechPart.TorsoR) != 0)
                {
                    critTorsoRLeft -= Mathf.Min(10, c.CriticalsUsedOnPart(Critical.MechPart.TorsoR));
                    if (critTorsoRLeft < 0)
                    { return true; }
                }
                if ((c.mechPart & Critical.MechPart.ArmR) != 0)
                {
                    critArmRLeft -= Mathf.Min(10, c.CriticalsUsedOnPart(Critical.MechPart.ArmR));
                    if (critArmRLeft < 0)
                    { return true; }
                }
                if ((c.mechPart & Critical.MechPart.ArmL) != 0)
                {
                    critArmLLeft -= Mathf.Min(10, c.CriticalsUsedOnPart(Critical.MechPart.ArmL));
                    if (critArmLLeft < 0)
                    { return true; }
                }
                if ((c.mechPart & Critical.MechPart.LegL) != 0)
                {
                    critLegLLeft -= c.CriticalsUsedOnPart(Critical.MechPart.LegL);
                    if (critLegLLeft < 0)
                    { return true; }
                }
                if ((c.mechPart & Critical.MechPart.LegR) != 0)
                {
                    critLegRLeft -= c.CriticalsUsedOnPart(Critical.MechPart.LegR);
                    if (critLegRLeft < 0)
                    { return true; }
                }
            }
            if (critHeadLeft < 0)
            { return true; }
            return false;
        }
    }



    /// <summary>
    /// Sums the free slots reported for all eight sections, so the total has no per-section detail.
    /// </summary>
    public int freeCriticalSpace
    {
        get
        {
            int free = 0;
            free += Critical.AvailableCriticalSpaceOnPart(this, Critical.MechPart.Head);
            free += Critical.AvailableCriticalSpaceOnPart(this, Critical.MechPart.TorsoC);
            free += Critical.AvailableCriticalSpaceOnPart(this, Critical.MechPart.TorsoR);
            free += Critical.AvailableCriticalSpaceOnPart(this, Critical.MechPart.TorsoL);
            free += Critical.AvailableCriticalSpaceOnPart(this, Critical.MechPart.ArmL);
            free += Critical.AvailableCriticalSpaceOnPart(this, Critical.MechPart.ArmR);
            free += Critical.AvailableCriticalSpaceOnPart(this, Critical.MechPart.LegL);
            free += Critical.AvailableCriticalSpaceOnPart(this, Critical.MechPart.LegR);
            return free;
        }
    }

    /// <summary>
    /// Engine heat sink slots still open: the maximum for the engine's rating, minus the
    /// blueprint's built-in heat sinks, minus heat sinks flagged as extra. For example, a maximum
    /// of 10 with 8 built in leaves 2, and three extra sinks make it -1. Without an engine the
    /// result is 0.
    /// </summary>
    public int extraEngineHeatSinkSpaceAvailable
    {
        get
        {
            if (engine != null)
            {
                int spare = Critical.EngineHeatsinksMax(engine.engineRate, engine.blueprint.engineHeatsinkCount) - engine.blueprint.engineHeatsinkCount;
                // Extra heat sinks are subtracted only when some spare exists; a zero or negative
                // spare is returned unchanged.
                if (spare > 0)
                {
                    foreach (Critical c in criticals)
                    {
                        if (c.blueprint.specificType == CriticalBlueprint.SpecificType.HeatSink && c.extraEngineHeatsink)
                        {
                            spare--;
                        }
                    }
                }
                return spare;
            }
            return 0;
        }
    }
    public Dictionary<int, Weapon> weapons
    {
        get
        {
            if (this._weapons == null)
            {
                this._weapons = new Dictionary<int, Weapon>();
            }
            return this._weapons;
        }
    }
    /// <summary>
    /// When nothing is selected, defaults to the weapon stored under key 0 rather than to any first
    /// entry. The choice is cached until the setter changes it.
    /// </summary>
    public Weapon currentWeapon
    {
        get
        {
            if (_currentWeapon == null)
            {
                if (weapons != null && weapons.Count > 0)
                {
                    _currentWeapon = weapons[0];
                }
            }
            return _currentWeapon;
        }
        set
        {
            _currentWeapon = value;
        }
    }

    /// <summary>
    /// Rounded to the nearest whole ton and cached on the first read with a definition; 47.6 gives
    /// 48. Before a definition exists it returns 0 and does not cache.
    /// </summary>
    public int tonnage
    {
        get
        {
            if (!_tonnageSet)
            {
                if (mechDefinition != null)
                {
                    _tonnage = Mathf.RoundToInt(Mech.TonnageFromDFN(chassis, mechDefinition));
                    _tonnageSet = true;
                }
            }
            return _tonnage;
        }
    }

    /// <summary>
    /// The definition is loaded first because tonnage, and with it every internal default below,
    /// depends on it. With autoVitalCriticals the constructor also installs a fixed set of vault
    /// blueprints by id and then sets armor.
    /// </summary>
    public Variant(Mech.Chassis chas, bool autoVitalCriticals = true)
    {
        chassis = chas;
        mechDefinition = Mech.GetMechDFN(chassis);
        if (autoVitalCriticals)
        {
            Critical.Add(this, Main.vault.GetFromID(611), Critical.MechPart.TorsoC, true);
        }
        // Reading tonnage here caches it for the whole variant. Each of the eight sections gets
        // its default internal points for that tonnage, with zero damage.
        Critical.MechPart cp = Critical.MechPart.Head;
        SetInternals_Total(cp, Mech.Internals_Defaults(tonnage, cp));

        cp = Critical.MechPart.TorsoC;
        SetInternals_Total(cp, Mech.Internals_Defaults(tonnage, cp));

        cp = Critical.MechPart.TorsoL;
        SetInternals_Total(cp, Mech.Internals_Defaults(tonnage, cp));

        cp = Critical.MechPart.TorsoR;
        SetInternals_Total(cp, Mech.Internals_Defaults(tonnage, cp));

        cp = Critical.MechPart.ArmL;
        SetInternals_Total(cp, Mech.Internals_Defaults(tonnage, cp));

        cp = Critical.MechPart.ArmR;
        SetInternals_Total(cp, Mech.Internals_Defaults(tonnage, cp));

        cp = Critical.MechPart.LegL;
        SetInternals_Total(cp, Mech.Internals_Defaults(tonnage, cp));

        cp = Critical.MechPart.LegR;
        SetInternals_Total(cp, Mech.Internals_Defaults(tonnage, cp));

        if (autoVitalCriticals)
        {
            Critical.Add(this, Main.vault.GetFromID(513), Critical.MechPart.AutoFixed, true);
            Critical.Add(this, Main.vault.GetFromID(507), Critical.MechPart.AutoFixed, true);
            // Requires engine to be set by the preceding Critical.Add calls; the rating is then
            // fixed at 250.
            engine.engineRate = 250;
            // Adds ids 522 through 537 but skips 528 and 529, which is 14 blueprints in all.
            for (int x = 522; x < 538; x++)
            {
                if (!(x == 528 || x == 529))
                {                
                    Critical.Add(this, Main.vault.GetFromID(x), Critical.MechPart.AutoFixed, true);
                }
            }
            
            Critical.Add(this, Main.vault.GetFromID(517), Critical.MechPart.AutoFixed, true);
            Critical.Add(this, Main.vault.GetFromID(518), Critical.MechPart.AutoFixed, true);
            Critical.Add(this, Main.vault.GetFromID(519), Critical.MechPart.AutoFixed, true);
            Critical.ArmorInternalCriticalInstall(Main.vault.GetFromID(602), this);

            // Setting armorTons needs an armor blueprint, so the armor install above must come
            // first. It puts the points for 8 tons into the unassigned pool, which
            // AutoDistributeArmorPoints then spreads.
            armorTons = 8f;
            AutoDistributeArmorPoints();
        }
    }

    /// <summary>
    /// Swaps a torso location between front and rear; any other location gives None.
    /// </summary>
    public static Critical.ArmorPointLocation WhichRearFrontTorso(Critical.ArmorPointLocation torso)
    {
        switch (torso)
        {
            case Critical.ArmorPointLocation.TorsoC:
                return Critical.ArmorPointLocation.TorsoC_B;
            case Critical.ArmorPointLocation.TorsoC_B:
                return Critical.ArmorPointLocation.TorsoC;
            case Critical.ArmorPointLocation.TorsoR:
                return Critical.ArmorPointLocation.TorsoR_B;
            case Critical.ArmorPointLocation.TorsoR_B:
                return Critical.ArmorPointLocation.TorsoR;
            case Critical.ArmorPointLocation.TorsoL:
                return Critical.ArmorPointLocation.TorsoL_B;
            case Critical.ArmorPointLocation.TorsoL_B:
                return Critical.ArmorPointLocation.TorsoL;
        }
        return Critical.ArmorPointLocation.None;
    }
    /// <summary>
    /// Zeros every location and puts all available points into the None pool. The zero writes
    /// always pass the cap check, and None's cap is unlimited, so all twelve entries exist
    /// afterwards.
    /// </summary>
    public void ResetArmorPoints()
    {
        SetArmor_Total(Critical.ArmorPointLocation.Head, 0);
        SetArmor_Total(Critical.ArmorPointLocation.TorsoC, 0);
        SetArmor_Total(Critical.ArmorPointLocation.TorsoC_B, 0);
        SetArmor_Total(Critical.ArmorPointLocation.TorsoL, 0);
        SetArmor_Total(Critical.ArmorPointLocation.TorsoL_B, 0);
        SetArmor_Total(Critical.ArmorPointLocation.TorsoR, 0);
        SetArmor_Total(Critical.ArmorPointLocation.TorsoR_B, 0);
        SetArmor_Total(Critical.ArmorPointLocation.ArmL, 0);
        SetArmor_Total(Critical.ArmorPointLocation.ArmR, 0);
        SetArmor_Total(Critical.ArmorPointLocation.LegL, 0);
        SetArmor_Total(Critical.ArmorPointLocation.LegR, 0);
        SetArmor_Total(Critical.ArmorPointLocation.None, armorPoints);
    }
    /// <summary>
    /// Starts from a reset and hands out one point per location per pass. Rear torso locations and
    /// None are skipped, so rear armor gets nothing. Passes continue until no location can take
    /// more or the pool is empty, and any remainder goes back to None. For example, with 3 points
    /// and three open front locations, one pass gives each location one point.
    /// </summary>
    public void AutoDistributeArmorPoints()
    {
        ResetArmorPoints();
        float unused = armor[Critical.ArmorPointLocation.None].total;
        bool anyAdded;
        do
        {
            anyAdded = false;
            // Changing kvp.Value.total during the foreach is allowed because entries are updated
            // through their references; no key is added or removed.
            foreach (KeyValuePair<Critical.ArmorPointLocation, FloatPair> kvp in armor)
            {
                switch (kvp.Key)
                {
                    case Critical.ArmorPointLocation.None:
                        continue;
                    case Critical.ArmorPointLocation.TorsoL_B:
                        continue;
                    case Critical.ArmorPointLocation.TorsoC_B:
                        continue;
                    case Critical.ArmorPointLocation.TorsoR_B:
                        continue;
                    default:
                        // A location stops receiving points once its total reaches
                        // MaxAllowedArmorPoints, two or three times its internals.
                        float maxPoints = MaxAllowedArmorPoints(kvp.Key);
                        if (unused > 0)
                        {
                            if (maxPoints > kvp.Value.total)
                            {
                                kvp.Value.total += 1;
                                unused -= 1;
                                anyAdded = true;
                            }
                        }
                        break;
                }
                
            }
        }
        while (anyAdded == true && unused > 0);
        SetArmor_Total(Critical.ArmorPointLocation.None, unused);
    }
    /// <summary>
    /// Twice the armor tonnage times the armor type's multiplier, rounded down. For example, 8 tons
    /// at 1.0 gives 16, and at 1.12 gives floor(17.92) = 17. Without an armor critical the result
    /// is 0.
    /// </summary>
    public int armorPoints
    {
        get
        {
            CriticalBlueprint ca = CurrentArmorType();
            if (ca != null)
            {
                return Mathf.FloorToInt(2f * armorTons * ca.armorTonMultiplier);
            }
            return 0;
        }
    }
    float _armorTons;
    /// <summary>
    /// Ignores negative or unchanged values. With no armor blueprint installed, the value is not
    /// stored at all. An increase adds the point difference to the None pool, and a decrease
    /// removes points. After a change, the mech lab armor sliders are refreshed if they exist.
    /// </summary>
    public float armorTons
    {
        get
        {
            return _armorTons;
        }
        set
        {
            if (value != _armorTons && value >= 0f)
            {
                CriticalBlueprint ca = CurrentArmorType();
                if (ca != null)
                {
                    float am = ca.armorTonMultiplier;
                    int newVal = Mathf.FloorToInt(2f * value * am);
                    int oldVal = Mathf.FloorToInt(2f * _armorTons * am);
                    // Points are compared after rounding down. At multiplier 1, going from 8 to
                    // 8.5 tons moves 16 points to 17 and adds 1 to None.
                    if (value > _armorTons)
                    {
                        this.SetArmor_Total(Critical.ArmorPointLocation.None, this.GetArmor_Total(Critical.ArmorPointLocation.None) + (newVal - oldVal));
                    }
                    else
                    {
                        // Removes points one per location per pass. While the None pool has
                        // points, only None is reduced, once per pass; after that every location
                        // with points loses one per pass. The loop stops when the difference is
                        // covered or nothing is left to remove.
                        int differ = oldVal - newVal;
                        while (differ > 0)
                        {
                            float remainingUnusedArmor = this.GetArmor_Total(Critical.ArmorPointLocation.None);
                            bool loopAgain = false;
                            foreach (KeyValuePair<Critical.ArmorPointLocation, FloatPair> kvp in armor)
                            {
                                // Because && binds tighter than ||, this reads as (pool not empty
                                // and key is None) or pool empty. The pool value is read once per
                                // while pass, so None is taken from again on the next pass.
                                if (remainingUnusedArmor > 0 && kvp.Key == Critical.ArmorPointLocation.None || remainingUnusedArmor <= 0)
                                {
                                    if (differ > 0 && kvp.Value.total > 0)
                                    {
                                        kvp.Value.total -= 1;
                                        differ -= 1;
                                        loopAgain = true;
                                    }

                                }
                            }
                            if (loopAgain == false)
                            {
                                break;
                            }
                        }
                    }
                    _armorTons = value;
                    if (MainUI.mainUI != null)
                    {
                        if (MainUI.mainUI.mechLab != null)
                        {
                            if (MainUI.mainUI.mechLab.armorUI != null)
                            {
                                MainUI.mainUI.mechLab.armorUI.RefreshPointsSliders();
                            }
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Scans on every call and returns the blueprint of the first ModularArmor critical; it does
    /// not use the armorType cache.
    /// </summary>
    public CriticalBlueprint CurrentArmorType()
    {
        foreach (Critical c in criticals)
        {
            if (c.blueprint.specificType == CriticalBlueprint.SpecificType.ModularArmor)
            {
                return c.blueprint;
            }
        }
        return null;
    }

    Dictionary<Critical.ArmorPointLocation, FloatPair> _armor;
    public Dictionary<Critical.ArmorPointLocation, FloatPair> armor
    {
        get
        {
            if (_armor == null)
            {
                _armor = new Dictionary<Critical.ArmorPointLocation, FloatPair>();
            }
            return _armor;
        }
    }
    /// <summary>
    /// Silently ignores any amount above the location's cap. For example, a head with 3 internals
    /// caps at 9, so setting 10 changes nothing. New entries start undamaged, and existing ones
    /// keep their damage.
    /// </summary>
    public void SetArmor_Total(Critical.ArmorPointLocation part, float amount)
    {
        if (this.MaxAllowedArmorPoints(part) >= amount)
        {
            if (!this.armor.ContainsKey(part))
            {
                this.armor.Add(part, new FloatPair(amount,0f));
                return;
            }
            this.armor[part].Set(amount, this.armor[part].damage);
        }
    }
    /// <summary>
    /// Reading a missing location adds it with zero total, so this getter can grow the dictionary.
    /// </summary>
    public float GetArmor_Total(Critical.ArmorPointLocation part)
    {
        if (!this.armor.ContainsKey(part))
        {
            this.armor.Add(part, new FloatPair(0, 0f));
        }
        return this.armor[part].total;
    }
    public float GetDamage_Total(Critical.ArmorPointLocation part)
    {
        if (!this.armor.ContainsKey(part))
        {
            this.armor.Add(part, new FloatPair(0f, 0f));
        }
        return this.armor[part].damage;
    }
    /// <summary>
    /// Only updates locations that already exist; damage for an unknown location is dropped.
    /// </summary>
    public void SetArmor_Damage(Critical.ArmorPointLocation part, float amount)
    {
        if (armor.ContainsKey(part))
        {
            armor[part].Set(armor[part].total, amount);
        }
    }
    /// <summary>
    /// Applies damage to one location. Armor absorbs first, and the overflow damages that section's
    /// internals. When internals are gone or overflow is turned off, the rest spills to
    /// neighbouring torso locations. Dice then decide critical hits. Recursive spill calls share
    /// flowTree and pass hitCriticals as false.
    /// </summary>
    public void AddArmor_Damage(Critical.ArmorPointLocation part, float amount, bool overflowToInternals = true, List<Critical.ArmorPointLocation> flowTree = null, bool hitCriticals = true)
    {
        // Offline, or with no mech, this instance applies strips and rolls itself. Networked, only
        // the local player's mech does, so remote copies do not roll again.
        bool localAuthority = true;
        if (mechUser != null && Main.reader.networked)
        {
            localAuthority = mechUser.networkedLocalPlayer;
        }
        // A location with no armor entry takes no damage of any kind.
        if (this.armor.ContainsKey(part))
        {
            FloatPair armo = this.armor[part];
            // Armour absorbs only what it has left. With total 20, damage 15 and amount 8, absorbed
            // is 5, armour ends fully damaged and 3 carries on.
            float absorbed = Mathf.Min(armo.total - armo.damage, amount);
            if (armo.damage < armo.total)
            {
                armo.damage += absorbed;
                armo.damage = Mathf.Clamp(armo.damage, 0, armo.total);
            }
            amount -= absorbed;
            if (amount > 0)
            {
                bool cascade = false;
                // Rear locations map to the same torso section as their fronts, so both share one
                // internal structure.
                Critical.MechPart section = ArmorPointToMechpart(part);
                if (overflowToInternals)
                {
                    if (this.GetInternals_Damage(section) < this.GetInternals_Total(section))
                    {

                        int internalPoints = 0;
                        // Amounts of 0.5 or more are rounded. Mathf.RoundToInt rounds halves to
                        // even, so 2.5 gives 2. Smaller amounts accumulate in the section's
                        // small-dosage store; three hits of 0.2 give 0.2, 0.4, then 0.6, which
                        // rounds to 1 point and resets the store.
                        if (amount >= 0.5f)
                        {
                            internalPoints = UnityEngine.Mathf.RoundToInt(amount);
                        }
                        else
                        {
                            float dosage = this.internals[section].internalDamage_smallDosage;
                            dosage += amount;
                            if (dosage >= 0.5f)
                            {
                                internalPoints = UnityEngine.Mathf.RoundToInt(dosage);
                                this.internals[section].internalDamage_smallDosage = 0f;
                            }
                            else
                            {
                                this.internals[section].internalDamage_smallDosage = dosage;
                            }
                        }
                        if (internalPoints > 0)
                        {
                            // Internal damage cannot exceed what the section has left. When
                            // nothing lands, critical rolls are skipped for this hit.
                            int applied = Mathf.Clamp(internalPoints, 0, this.internals[section].total - this.internals[section].damage);
                            if (hitCriticals && applied < 1)
                            {
                                hitCriticals = false;
                            }
                            this.internals[section].damage += applied;
                            amount -= applied;
                            // A section whose internals are exhausted is stripped with critical
                            // hits. A side torso also takes its arm, without critical hits.
                            if (this.GetInternals_Damage(section) >= this.GetInternals_Total(section))
                            {
                                if (localAuthority)
                                {
                                    this.PartCriticalStrip(section, true);
                                    switch (section)
                                    {
                                        case Critical.MechPart.TorsoL:
                                            this.PartCriticalStrip(Critical.MechPart.ArmL, false);
                                            break;
                                        case Critical.MechPart.TorsoR:
                                            this.PartCriticalStrip(Critical.MechPart.ArmR, false);
                                            break;
                                        default:
                                            break;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        cascade = true;
                    }
                }
                else
                {
                    cascade = true;
                }
                // Functional CASE in the section stops spill from front locations; hits on rear
                // locations spill regardless of CASE.
                if (!BackArmor(part))
                {
                    foreach (Critical c in this.criticals)
                    {
                        if (c.functional && (c.mechPart & section) != 0 && c.blueprint.specificType == CriticalBlueprint.SpecificType.CASE)
                        {
                            cascade = false;
                            break;
                        }
                    }
                }
                if (cascade)
                {
                    // The first call builds the list of locations still allowed to receive spill.
                    // Recursive calls share it and each removes its own location, so within one
                    // hit chain each location receives spill at most once.
                    if (flowTree == null)
                    {
                        flowTree = new List<Critical.ArmorPointLocation>();
                        flowTree.Add(Critical.ArmorPointLocation.Head);
                        flowTree.Add(Critical.ArmorPointLocation.TorsoC_B);
                        flowTree.Add(Critical.ArmorPointLocation.TorsoC);
                        flowTree.Add(Critical.ArmorPointLocation.TorsoL);
                        flowTree.Add(Critical.ArmorPointLocation.TorsoR);
                        flowTree.Add(Critical.ArmorPointLocation.TorsoL_B);
                        flowTree.Add(Critical.ArmorPointLocation.TorsoR_B);
                        flowTree.Add(Critical.ArmorPointLocation.LegL);
                        flowTree.Add(Critical.ArmorPointLocation.LegR);
                        flowTree.Add(Critical.ArmorPointLocation.ArmL);
                        flowTree.Add(Critical.ArmorPointLocation.ArmR);
                    }
                    flowTree.Remove(part);
                    // Only torso locations have neighbours. Overflow from the head, arms or legs
                    // goes nowhere. The centre torso spreads to the head, both side torsos and
                    // both legs.
                    List<Critical.ArmorPointLocation> neighbours = new List<Critical.ArmorPointLocation>();
                    switch (part)
                    {
                        case Critical.ArmorPointLocation.TorsoL:
                            neighbours.Add(Critical.ArmorPointLocation.TorsoC);
                            break;
                        case Critical.ArmorPointLocation.TorsoC:
                            neighbours.Add(Critical.ArmorPointLocation.Head);
                            neighbours.Add(Critical.ArmorPointLocation.TorsoL);
                            neighbours.Add(Critical.ArmorPointLocation.TorsoR);
                            neighbours.Add(Critical.ArmorPointLocation.LegL);
                            neighbours.Add(Critical.ArmorPointLocation.LegR);
                            break;
                        case Critical.ArmorPointLocation.TorsoL_B:
                            neighbours.Add(Critical.ArmorPointLocation.TorsoL);
                            break;
                        case Critical.ArmorPointLocation.TorsoC_B:
                            neighbours.Add(Critical.ArmorPointLocation.TorsoC);
                            break;
                        case Critical.ArmorPointLocation.TorsoR:
                            neighbours.Add(Critical.ArmorPointLocation.TorsoC);
                            break;
                        case Critical.ArmorPointLocation.TorsoR_B:
                            neighbours.Add(Critical.ArmorPointLocation.TorsoR);
                            break;
                    }
                    if (neighbours.Count > 0)
                    {
                        // Overflow is split evenly. For example, 10 from the centre torso becomes
                        // 2 for each of its five neighbours. A neighbour already used keeps no
                        // share, and its part is not passed on.
                        float subDeal = amount / neighbours.Count;
                        foreach (Critical.ArmorPointLocation loc in neighbours)
                        {
                            if (flowTree.Contains(loc))
                            {
                                this.AddArmor_Damage(loc, subDeal, overflowToInternals, flowTree, false);
                                flowTree.Remove(loc);
                                amount -= subDeal;
                            }
                        }
                    }
                }

            }
            if (hitCriticals)
            {
                if (localAuthority)
                {
                    // Two six-sided rolls, because Random.Range with ints excludes the upper bound
                    // and so gives 1 to 6.
                    int limbLossFate = UnityEngine.Random.Range(1, 7);
                    int limbLossFate2 = UnityEngine.Random.Range(1, 7);
                    // While armor still stands, only a total of 2 causes a single random critical
                    // hit.
                    if (armo.damage < armo.total)
                    {
                        int limbLossRes = limbLossFate + limbLossFate2;
                        if (limbLossRes == 2)
                        {
                            this.CriticalHit_Random(part, 1f);
                            return;
                        }
                    }
                    else
                    {
                        {
                            int limbLossRes = limbLossFate + limbLossFate2;
                            // Once armor is fully damaged, 8 or 9 gives one critical, 10 or 11
                            // gives two, and 12 strips a leg or gives three criticals elsewhere.
                            // Any total from 2 to 7 gives nothing.
                            switch (limbLossRes)
                            {
                                case 8:
                                case 9:
                                    this.CriticalHit_Random(part, 1f);
                                    return;
                                case 10:
                                case 11:
                                    this.CriticalHit_Random(part, 1f);
                                    this.CriticalHit_Random(part, 1f);
                                    return;
                                case 12:
                                    switch (part)
                                    {
                                        case Critical.ArmorPointLocation.LegL:
                                        case Critical.ArmorPointLocation.LegR:
                                            this.PartCriticalStrip(ArmorPointToMechpart(part), false);
                                            return;
                                    }
                                    break;
                                default:
                                    return;
                            }
                            // Reached only for a 12 on a location that is not a leg.
                            this.CriticalHit_Random(part, 1f);
                            this.CriticalHit_Random(part, 1f);
                            this.CriticalHit_Random(part, 1f);
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// True only for the three rear torso locations.
    /// </summary>
    internal static bool BackArmor(Critical.ArmorPointLocation part)
    {
        switch (part)
        {
            case Critical.ArmorPointLocation.TorsoL_B:
            case Critical.ArmorPointLocation.TorsoC_B:
            case Critical.ArmorPointLocation.TorsoR_B:
                return true;
        }
        return false;
    }

        /// <summary>
        /// Marks every critical on the part as blown off and can raise its hits to at least
        /// criticalHitMultiplier. PartBlowOff is reached once per limb thanks to the PartBlownOff
        /// guard. An engine in a side torso is kept and takes one hit instead.
        /// </summary>
        public void PartCriticalStrip(Critical.MechPart part, bool doCriticalHits = false)
    {
        // This local shadows the engine property and ends up holding the last engine critical
        // found in a side torso.
        Critical engine = null;
        foreach (Critical crit in this.criticals)
        {
            if (((crit.mechPart & part) != 0))
            {
                bool loseIt = true;
                //engine in side torso does not get stripped
                if (part == Critical.MechPart.TorsoL || part == Critical.MechPart.TorsoR)
                {
                    if (crit.blueprint.specificType == CriticalBlueprint.SpecificType.Engine)
                    {
                        loseIt = false;
                        engine = crit;
                    }
                }
                if (loseIt)
                {
                    if (doCriticalHits)
                    {
                        crit.hits = Mathf.Max(Critical.criticalHitMultiplier, crit.hits);
                    }
                    crit.blownOff = true;
                    if (!this.PartBlownOff(part))
                    {
                        this.PartBlowOff(part);
                    }
                }
            }
        }
        bool localAuthority = true;
        if (mechUser != null && Main.reader.networked)
        {
            localAuthority = mechUser.networkedLocalPlayer;
        }
        // The engine hit is limited to the instance with local authority, so a networked match
        // counts it once.
        if(engine != null &localAuthority)
        {
            engine.hits += 1f;
        }
    }
    /// <summary>
    /// Built once, on the first read with a non-empty criticals list, mapping indices 0 to n-1 in
    /// list order. Later changes to criticals do not rebuild it. It stays null while criticals is
    /// empty.
    /// </summary>
    Dictionary<int, Critical> _orderedCriticals;
    public Dictionary<int, Critical> orderedCriticals
    {
        get
        {
            if (criticals != null && criticals.Count > 0)
            {
                if (_orderedCriticals == null)
                {
                    _orderedCriticals = new Dictionary<int, Critical>();
                    int i = 0;
                    foreach (Critical c in criticals)
                    {
                        _orderedCriticals.Add(i, c);
                        i++;
                    }
                }
            }
            return _orderedCriticals;
        }
    }

    /// <summary>
    /// Picks one functional critical on the location's section uniformly at random, excluding CASE,
    /// BAP and ECM, and adds damage rounded up to its hits; 0.3 adds 1. It does nothing if no
    /// critical qualifies.
    /// </summary>
    public void CriticalHit_Random(Critical.ArmorPointLocation part, float damage)
    {
        List<KeyValuePair<int, Critical>> canHit = null;
        foreach (KeyValuePair<int, Critical> w in orderedCriticals)
        {
            Critical c = w.Value;
            if ((c.mechPart & ArmorPointToMechpart(part)) != 0 && c.functional)
            {
                switch (c.blueprint.specificType)
                {
                    case CriticalBlueprint.SpecificType.CASE:
                    case CriticalBlueprint.SpecificType.BAP:
                    case CriticalBlueprint.SpecificType.ECM:
                        continue;
                }
                if (canHit == null)
                {
                    canHit = new List<KeyValuePair<int, Critical>>();
                }
                canHit.Add(w);
            }
        }
        if (canHit != null)
        {
            int winner = UnityEngine.Random.Range(0, canHit.Count);
            Critical cri = canHit[winner].Value;
            if (cri != null)
            {
                cri.hits += Mathf.CeilToInt(damage);
            }
        }
    }
    /// <summary>
    /// None is unlimited so the pool can hold any amount. The head allows three times its internals
    /// and every other location twice. A front and rear torso pair each get their own cap from the
    /// same internals.
    /// </summary>
    public int MaxAllowedArmorPoints(Critical.ArmorPointLocation part)
    {
        if (part == Critical.ArmorPointLocation.None)
        {
            return int.MaxValue;
        }
        if (part == Critical.ArmorPointLocation.Head)
        {
            return this.GetInternals_Total(ArmorPointToMechpart(part)) * 3;
        }
        return this.GetInternals_Total(ArmorPointToMechpart(part)) * 2;
    }
    /// <summary>
    /// Both front and rear torso locations map to their section. Anything unmatched, including Head
    /// and None, maps to Head.
    /// </summary>
    public static Critical.MechPart ArmorPointToMechpart(Critical.ArmorPointLocation part)
    {
        switch (part)
        {
            case Critical.ArmorPointLocation.TorsoC:
            case Critical.ArmorPointLocation.TorsoC_B:
                return Critical.MechPart.TorsoC;

            case Critical.ArmorPointLocation.TorsoL:
            case Critical.ArmorPointLocation.TorsoL_B:
                return Critical.MechPart.TorsoL;

            case Critical.ArmorPointLocation.TorsoR:
            case Critical.ArmorPointLocation.TorsoR_B:
                return Critical.MechPart.TorsoR;

            case Critical.ArmorPointLocation.ArmL:
                return Critical.MechPart.ArmL;

            case Critical.ArmorPointLocation.ArmR:
                return Critical.MechPart.ArmR;

            case Critical.ArmorPointLocation.LegL:
                return Critical.MechPart.LegL;

            case Critical.ArmorPointLocation.LegR:
                return Critical.MechPart.LegR;
        }
        return Critical.MechPart.Head;
    }

    Dictionary<Critical.MechPart, IntergerPair> _internals;
    public Dictionary<Critical.MechPart, IntergerPair> internals
    {
        get
        {
            if (_internals == null)
            {
                _internals = new Dictionary<Critical.MechPart, IntergerPair>();
            }
            return _internals;
        }
    }
    /// <summary>
    /// Changing the total keeps existing damage; a new section starts undamaged.
    /// </summary>
    public void SetInternals_Total(Critical.MechPart part, int amount)
    {
        if (!this.internals.ContainsKey(part))
        {
            this.internals.Add(part, new IntergerPair(amount, 0));
            return;
        }
        this.internals[part].Set(amount, this.internals[part].damage);
    }
    /// <summary>
    /// Like GetArmor_Total, reading an unknown section adds it with zero values.
    /// </summary>
    public int GetInternals_Total(Critical.MechPart part)
    {
        if (!this.internals.ContainsKey(part))
        {
            this.internals.Add(part, new IntergerPair(0, 0));
        }
        return this.internals[part].total;
    }
    public int GetInternals_Damage(Critical.MechPart part)
    {
        if (!this.internals.ContainsKey(part))
        {
            this.internals.Add(part, new IntergerPair(0, 0));
        }
        return this.internals[part].damage;
    }
    /// <summary>
    /// Damage for a section without an entry is dropped.
    /// </summary>
    public void SetInternals_Damage(Critical.MechPart part, int amount)
    {
        if (this.internals.ContainsKey(part))
        {
            this.internals[part].Set(this.internals[part].total, amount);
        }
    }

    /// <summary>
    /// Sums every location rounded up, including the None pool, so 8.2 counts as 9.
    /// </summary>
    internal int totalArmorPoints
    {
        get
        {
            int o = 0;
            foreach (KeyValuePair<Critical.ArmorPointLocation, FloatPair> kvp in armor)
            {
                o += Mathf.CeilToInt(kvp.Value.total);
            }
            return o;
        }
    }
    List<Critical> _criticals;
    public List<Critical> criticals
    {
        get
        {
            if (_criticals == null)
            {
                _criticals = new List<Critical>();
            }
            return _criticals;
        }
    }
    /// <summary>
    /// Builds a VariantMini from name, description, skin, chassis, each critical converted to
    /// CriticalMini, armor tons and copies of all twelve armor entries. filename, readOnly,
    /// modified, internals and limb flags are not carried. A null variant gives null.
    /// </summary>
    public static implicit operator VariantMini(Variant v)
    {
        if (v != null)
        {
            VariantMini vm = new VariantMini();
            vm.name = v.name;
            vm.description = v.description;
            vm.skin = v.skin;
            vm.criticals = new CriticalMini[v.criticals.Count];
            vm.chassis = v.chassis;
            int i = 0;
            foreach (Critical c in v.criticals)
            {
                vm.criticals[i] = (CriticalMini)c;
                i++;
            }
            vm.armorTons = v.armorTons;
            if (v.armor != null)
            {
                // Each indexer read requires the location to exist in armor; ResetArmorPoints
                // creates all twelve.
                vm.armorNone = v.armor[Critical.ArmorPointLocation.None].Copy();
                vm.armorHead = v.armor[Critical.ArmorPointLocation.Head].Copy();
                vm.armorTorsoC = v.armor[Critical.ArmorPointLocation.TorsoC].Copy();
                vm.armorTorsoC_B = v.armor[Critical.ArmorPointLocation.TorsoC_B].Copy();
                vm.armorTorsoL = v.armor[Critical.ArmorPointLocation.TorsoL].Copy();
                vm.armorTorsoL_B = v.armor[Critical.ArmorPointLocation.TorsoL_B].Copy();
                vm.armorTorsoR = v.armor[Critical.ArmorPointLocation.TorsoR].Copy();
                vm.armorTorsoR_B = v.armor[Critical.ArmorPointLocation.TorsoR_B].Copy();
                vm.armorArmL = v.armor[Critical.ArmorPointLocation.ArmL].Copy();
                vm.armorLegL = v.armor[Critical.ArmorPointLocation.LegL].Copy();
                vm.armorArmR = v.armor[Critical.ArmorPointLocation.ArmR].Copy();
                vm.armorLegR = v.armor[Critical.ArmorPointLocation.LegR].Copy();
            }
            else
            {
                vm.armorNone = new FloatPair(0f, 0f);
                vm.armorHead = new FloatPair(0f, 0f);
                vm.armorTorsoC = new FloatPair(0f, 0f);
                vm.armorTorsoC_B = new FloatPair(0f, 0f);
                vm.armorTorsoL = new FloatPair(0f, 0f);
                vm.armorTorsoL_B = new FloatPair(0f, 0f);
                vm.armorTorsoR = new FloatPair(0f, 0f);
                vm.armorTorsoR_B = new FloatPair(0f, 0f);
                vm.armorArmL = new FloatPair(0f, 0f);
                vm.armorLegL = new FloatPair(0f, 0f);
                vm.armorArmR = new FloatPair(0f, 0f);
                vm.armorLegR = new FloatPair(0f, 0f);
            }
            return vm;
        }

        return null;
    }
}
