/*
 * Setup details kept as a registration side and a client email.
 */
using System;

namespace WeltaVan.Logic.Settings
{
    [Serializable]
    public class SetupSettings
    {
        public string RegistrationSide { get; set; }

        public string ClientEmail { get; set; }
    }
}
