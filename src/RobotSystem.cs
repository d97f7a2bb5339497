/*
 * Keeps a process-wide static map from string keys to SysData entries, each holding a set of
 * Node_Assemble benches. Looking up a key adds an empty entry when the key is absent. SysData is a
 * struct, but its HashSet is a reference, so returned copies share the stored set and changes to
 * m_benches reach the map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;
using tainicom.TreeViewEx;
using static ZenlaRia.RobotSystem;

namespace ZenlaRia
{
    public class RobotSystem
    {
        public struct SysData
        {
            public HashSet<Node_Assemble> m_benches;
            public SysData()
            {
                m_benches = new HashSet<Node_Assemble>();
            }
        }


        static Dictionary<string, SysData> s_system = new Dictionary<string, SysData>();

        public static Dictionary<string, SysData> GetSystemData()
        {
            return s_system;
        }

        public static SysData GetSystemData(string key)
        {
            // The new SysData, with its own HashSet, is built before the lookup, so each call
            // allocates a set. When the key already exists, that set is thrown away.
            SysData ret = new SysData();
            if(!s_system.ContainsKey(key))
            {
                s_system.Add(key, ret);
            }
            else
            {
                ret = s_system[key];
            }
            return ret;
        }

        /// <summary>
        /// A null bench gives false. An unknown key gets registered with an empty set, and then the
        /// loop body never runs, so the result is false.
        /// </summary>
        public static Boolean SystemHasBench(string key, Node_Assemble ben)
        {
            if (ben == null)
                return false;
            Boolean ret = false;
            SysData d = GetSystemData(key);
            for (int i = 0; i < d.m_benches.Count; i++)
            {
                if (d.m_benches.Contains(ben))
                {
                    ret = true;
                    break;
                }
            }
            return ret;
        }

    }

}
