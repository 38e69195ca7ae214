using System;
using System.Collections.Generic;

namespace Framework
{
    /// <summary>
    /// The kind of a provider by its name (cm323, cm323sc, telecommuter, rest, iporest). There is
    /// one instance per name (in any case), so types compare with == and serve as dictionary keys;
    /// the name keeps the spelling it was first asked for with.
    /// </summary>
    public class ProviderType
    {
        private static readonly Dictionary<string, ProviderType> providerTypes = new Dictionary<string, ProviderType>(StringComparer.OrdinalIgnoreCase);

        private readonly string name;

        private ProviderType(string name)
        {
            this.name = name;
        }

        public static ProviderType GetProviderType(string name)
        {
            string key = name ?? string.Empty;
            lock (providerTypes)
            {
                ProviderType providerType;
                if (!providerTypes.TryGetValue(key, out providerType))
                {
                    providerType = new ProviderType(key);
                    providerTypes.Add(key, providerType);
                }
                return providerType;
            }
        }

        public override string ToString()
        {
            return name;
        }
    }
}
