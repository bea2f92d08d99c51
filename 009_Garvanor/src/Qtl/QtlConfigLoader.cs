/*
 * Resolves a type qualifier name once, during construction. A value reached through the connection
 * group manager's config file takes precedence. The "QtlSettings" application config section is
 * read only when that chain yields null, including when no manager is passed.
 */
using System.Configuration;
using Garvanor.Config;
using NorveRel.Config;

namespace Garvanor.Qtl
{
    public class QtlConfigLoader
    {
        private const string CONFIG_SECTION_PATH = "QtlSettings";
        public string TypeQualifierName { get; private set; }

        public QtlConfigLoader(ConnectionGroupManager cgm = null)
        {
            LoadConfig(cgm);
        }

        private void LoadConfig(ConnectionGroupManager cgm)
        {
            var typeQQualifiedName = cgm?.ConfigFile?.QtlConfig?.TypeQualifierName;
            if (typeQQualifiedName == null)
            {
                var section = ConfigurationManager.GetSection(CONFIG_SECTION_PATH) as QtlConfigSection;
                // If the section is absent or is not a QtlConfigSection, TypeQualifierName stays
                // null.
                if (section == null) return;
                typeQQualifiedName = section.TypeQualifierName;
            }

            TypeQualifierName = typeQQualifiedName;
        }
    }
}
