/*
 * Holds the outgoing mail account and server values; ExpandableObjectConverter lets a property
 * grid unfold them as nested fields.
 */
using System;
using System.ComponentModel;

namespace WeltaVan.Logic.Settings
{
    [Serializable]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class EmailSettings
    {
        public string UserName { get; set; }

        public string Password { get; set; }

        public string Email { get; set; }

        public bool UseSsl { get; set; }

        public string SmtpServer { get; set; }

        public int Port { get; set; }
    }
}
