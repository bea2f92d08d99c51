/*
 * Internal two-value enum, Nuc or Prot, for the database type.
 */
namespace Garvanor.Forms
{
    internal enum DbType
    {
        Nuc,
        Prot
    }
}
