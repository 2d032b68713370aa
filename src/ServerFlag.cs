/*
 * Keeps a table of server-provided string flags that is stored through DB under "ServerExtend" and
 * rebuilt from it. The first instance built loads the stored string and becomes Instance.
 * LoadServerFlag stores new data and parses it again, and the getters read the parsed table.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ServerFlag
{
    public static ServerFlag Instance;

    private Dictionary<string,string> m_serverExtend = new Dictionary<string, string>();

    public ServerFlag()
    {
        if(Instance == null)
        {
            LoadServerExtend();

            Instance = this;
        }
    }

    void LoadServerExtend()
    {
        m_serverExtend.Clear();
        string aExtend = DB.GetString("ServerExtend");

        if (!string.IsNullOrEmpty(aExtend))
        {
            // Entries are "key,value" pairs separated by '|', so "a,1|b,2" gives a→1 and b→2, and
            // any comma fields after the second are ignored. A pair with no comma, or a repeated
            // key, throws inside the try and is skipped.
            string[] fieldPairs = aExtend.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string fields in fieldPairs)
            {
                try
                {
                    string[] f = fields.Split(',');

                    m_serverExtend.Add(f[0],f[1]);
                }
                catch
                {

                }
            }


        }
    }

    public void LoadServerFlag(string serverdata)
    {
        DB.SetString("ServerExtend", serverdata);

        LoadServerExtend();
    }

    /// <summary>
    /// A missing key yields 0, and a value that is not an integer makes Convert.ToInt32 throw.
    /// </summary>
    public int GetIntFlag(string key)
    {
        if(m_serverExtend.ContainsKey(key))
        {
            return Convert.ToInt32(m_serverExtend[key]);
        }

        return 0;
    }

    public bool ContainsKey(string key)
    {
        return m_serverExtend.ContainsKey(key);
    }

    public string GetStringFlag(string key)
    {
        if (m_serverExtend.ContainsKey(key))
        {
            return m_serverExtend[key];
        }

        return string.Empty;
    }

    public void Dump()
    {

    }
}
