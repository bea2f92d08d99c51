/*
 * Enumerates OAuth provider kinds: two named providers plus Unknown.
 */
using System.Windows.Forms;
using Qualara.Db;
using NorveRel.Version;

namespace NorveRel.Auth {
    public enum OAuthProviderType {
        Google,
        Microsoft,
        Unknown
    }
}
