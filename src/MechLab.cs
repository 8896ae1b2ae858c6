/*
 * Keeps the saved variants in memory, grouped by chassis, along with the variant open in the lab
 * diagram and the armour points its sliders show. ReadAllVariants rebuilds the whole store from
 * the JSON files on disk on each call. RefreshPointsSliders rebuilds the slider values from the
 * open variant, so it has to run again after that variant or its armour changes.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public partial class MainUI
{
    /// <summary>
    /// The mech lab: the stored variants (VariantMini files in variantsPath), and the one open in
    /// the diagram.
    /// </summary>
    public class MechLab
    {
        public static string variantsPath
        {
            get
            {
                return Application.persistentDataPath + "/variants";
            }
        }

        private static Dictionary<string, Dictionary<string, Variant>> _allVariants;
        // By chassis codename, then by variant name.
        public static Dictionary<string, Dictionary<string, Variant>> allVariants
        {
            get
            {
                if (_allVariants == null)
                {
                    _allVariants = new Dictionary<string, Dictionary<string, Variant>>();
                }
                return _allVariants;
            }
        }

        public static void ReadAllVariants()
        {
            // Cleared first, so variants whose files are gone disappear; an absent folder leaves
            // the store empty.
            allVariants.Clear();
            if (!Directory.Exists(variantsPath))
            {
                return;
            }
            foreach (string file in Directory.GetFiles(variantsPath, "*.json"))
            {
                // Becomes a Variant through VariantMini's implicit operator. A file that
                // JsonUtility cannot parse throws out of the loop and leaves the store partly
                // filled.
                Variant v = JsonUtility.FromJson<VariantMini>(File.ReadAllText(file));
                v.filename = file;
                if (string.IsNullOrEmpty(v.name))
                {
                    // An unnamed variant takes its file name: variants/hunter.json gives "hunter".
                    v.name = Path.GetFileNameWithoutExtension(file);
                }
                // Keys are the lowercased chassis enum names.
                string mech = v.chassis.ToString().ToLowerInvariant();
                if (!allVariants.ContainsKey(mech))
                {
                    allVariants.Add(mech, new Dictionary<string, Variant>());
                }
                // When two files share a chassis and a name, the file read later wins, and
                // GetFiles does not promise any order.
                allVariants[mech][v.name] = v;
            }
        }

        public Diagram diagram = new Diagram();
        public ArmorUI armorUI;

        public MechLab()
        {
            armorUI = new ArmorUI(this);
        }

        public class Diagram
        {
            public Variant variant;
        }

        public class ArmorUI
        {
            private MechLab lab;
            private Dictionary<Critical.ArmorPointLocation, float> _sliders;
            // Points per armour location, as the sliders show them.
            public Dictionary<Critical.ArmorPointLocation, float> sliders
            {
                get
                {
                    if (_sliders == null)
                    {
                        _sliders = new Dictionary<Critical.ArmorPointLocation, float>();
                    }
                    return _sliders;
                }
            }

            public ArmorUI(MechLab lab)
            {
                this.lab = lab;
            }

            public void RefreshPointsSliders()
            {
                // Cleared first, so with no open variant the sliders are empty. Only totals are
                // copied; damage is not shown.
                sliders.Clear();
                if (lab.diagram.variant != null)
                {
                    foreach (KeyValuePair<Critical.ArmorPointLocation, FloatPair> kvp in lab.diagram.variant.armor)
                    {
                        sliders[kvp.Key] = kvp.Value.total;
                    }
                }
            }
        }
    }
}
