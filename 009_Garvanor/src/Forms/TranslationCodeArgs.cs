/*
 * Event arguments that carry one publicly writable map id, set at construction.
 */
using System;
using Qualara.Db;

namespace Garvanor.Forms
{
    public class TranslationCodeArgs : EventArgs
    {
        public NumId MapId;

        public TranslationCodeArgs(NumId mapId)
        {
            MapId = mapId;
        }
    }
}
