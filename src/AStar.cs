using System.Collections.Generic;
using UnityEngine;

public static class AStar
{
    public class Net
    {
        public enum NetType
        {
            Region,
            AINet,
            WayNet
        }

        public NetType netType;
        public LinkedList<Node> nodes = new LinkedList<Node>();

        // The named nodes of this net, by name, read from nodes each time so both stay one set.
        // Unnamed nodes are left out; of two with the same name the first is kept.
        public SortedDictionary<string, Node> sortedNodes
        {
            get
            {
                SortedDictionary<string, Node> sorted = new SortedDictionary<string, Node>();
                foreach (Node n in nodes)
                {
                    if (n.name != null && !sorted.ContainsKey(n.name))
                    {
                        sorted.Add(n.name, n);
                    }
                }

                return sorted;
            }
        }
    }

    public class Node
    {
        public Net net;
        public string name;
        public Vector3 position;
        public List<Node> links = new List<Node>();

        public Node(Net net, Vector3 position)
        {
            this.net = net;
            this.position = position;
        }
    }
}
