// Stand-in for the DeltaDNA analytics SDK's event data (Params, GameEvent, Product): named parameters held in dictionaries.
using System.Collections.Generic;

namespace DeltaDNA
{
    public class Params
    {
        protected Dictionary<string, object> m_Params = new Dictionary<string, object>();

        public Params AddParam(string key, object value)
        {
            m_Params[key] = value;
            return this;
        }

        public object GetParam(string key)
        {
            object value;
            return m_Params.TryGetValue(key, out value) ? value : null;
        }

        // Nested Params become dictionaries too.
        public Dictionary<string, object> AsDictionary()
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            foreach (KeyValuePair<string, object> pair in m_Params)
            {
                Params nested = pair.Value as Params;
                result[pair.Key] = nested != null ? nested.AsDictionary() : pair.Value;
            }
            return result;
        }
    }

    public class GameEvent
    {
        Params m_Parameters = new Params();

        public GameEvent(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public Params parameters { get { return m_Parameters; } }

        public GameEvent AddParam(string key, object value)
        {
            m_Parameters.AddParam(key, value);
            return this;
        }

        public Dictionary<string, object> AsDictionary()
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            result["eventName"] = Name;
            result["eventParams"] = m_Parameters.AsDictionary();
            return result;
        }
    }

    public class Product : Params
    {
        List<Dictionary<string, object>> m_VirtualCurrencies;

        public Product SetRealCurrency(string type, int amount)
        {
            Dictionary<string, object> realCurrency = new Dictionary<string, object>();
            realCurrency["realCurrencyType"] = type;
            realCurrency["realCurrencyAmount"] = amount;
            m_Params["realCurrency"] = realCurrency;
            return this;
        }

        public Product AddVirtualCurrency(string name, string type, int amount)
        {
            if (m_VirtualCurrencies == null)
            {
                m_VirtualCurrencies = new List<Dictionary<string, object>>();
                m_Params["virtualCurrencies"] = m_VirtualCurrencies;
            }
            Dictionary<string, object> currency = new Dictionary<string, object>();
            currency["virtualCurrency"] = new Dictionary<string, object>
            {
                { "virtualCurrencyName", name },
                { "virtualCurrencyType", type },
                { "virtualCurrencyAmount", amount }
            };
            m_VirtualCurrencies.Add(currency);
            return this;
        }
    }
}
