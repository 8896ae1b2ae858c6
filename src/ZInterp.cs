using System;
using System.Collections.Generic;

// The world scripts from interp.zbd, by file name ("c1.gs"). A script is lines of
// "<command> <name>": "anim" starts the world animation of that name, "hide"/"show" turn the
// world nodes of that name off/on.
public class ZInterp
{
    public Dictionary<string, List<string>> scripts;

    public ZInterp(Dictionary<string, List<string>> scripts)
    {
        this.scripts = scripts;
    }

    // Throws when the script is not there.
    public void Process(string scriptName)
    {
        ZRoot world = Main.reader.world;
        foreach (string line in scripts[scriptName])
        {
            string[] words = line.Split((char[]) null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length < 2)
            {
                continue;
            }

            switch (words[0])
            {
                case "anim":
                    AnimDef anim = world.WorldAnimation_FirstOf(words[1]);
                    if (anim != null)
                    {
                        anim.InitSequencesStart();
                    }

                    break;
                case "hide":
                case "show":
                    foreach (ZNode zn in world.nodes.Values)
                    {
                        if (zn.name == words[1] && zn.unityOb != null)
                        {
                            zn.unityOb.SetActive(words[0] == "show");
                        }
                    }

                    break;
            }
        }
    }
}
