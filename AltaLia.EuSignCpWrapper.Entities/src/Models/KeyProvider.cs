/*
 * Groups the devices of one key-device type under that type's index and name. All three properties
 * are set once in the constructor and are read-only afterwards.
 */
using System.Collections.Generic;

namespace AltaLia.EuSignCpWrapper.Entities.Models
{
    public class KeyProvider
    {
        public string Type { get; private set; }

        public int TypeIndex { get; private set; }

        public List<Device> Providers { get; private set; }

        public KeyProvider(int typeIndex, string type, List<Device> providers)
        {
            TypeIndex = typeIndex;
            Type = type;
            // Stores the list reference as given, so later changes to that list show here and a
            // null list stays null.
            Providers = providers;
        }
    }
}
