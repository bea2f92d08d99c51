/*
 * Holds an annotation method name, whether it is cDNA rather than CDS, and its display color, with
 * field-by-field equality.
 */
using System;
using Qualara.Common;
using Qualara.Db;
using Qualara.Db.Factory;
using JetBrains.Annotations;
using log4net;

namespace NorveRel
{
    public class AnnotMethod
    {
        public string Method;
        public bool IsCdna;
        public ColorRGB Color;
        /// <summary>
        /// Derived from IsCdna and never stored separately.
        /// </summary>
        public bool IsCds => !IsCdna;
        
        public bool Equals(AnnotMethod annotMethod)
        {
            return Method.Equals(annotMethod.Method) && IsCdna == annotMethod.IsCdna && Color.Equals(annotMethod.Color);
        }
    }
}
