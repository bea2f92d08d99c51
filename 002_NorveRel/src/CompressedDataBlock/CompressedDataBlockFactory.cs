/*
 * Maps each compressed data block type to the parameterless constructor of the class that
 * implements it, and creates fresh block instances from that map. The static constructor scans the
 * assembly containing IDao once, before the first CreateDataBlock call can run. A class is
 * registered only if it has a CompressedDataBlockTypeAttribute and a parameterless constructor.
 * Each type keeps the first class found. CreateDataBlock looks up the type and invokes the stored
 * constructor with no arguments.
 */
using Qualara.Common;
using Qualara.IO;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace NorveRel.CompressedDataBlock
{
    public static class CompressedDataBlockFactory
    {
        // Need to collect all compressed data blocks
        private static readonly IDictionary<CompressedDataBlockType, ConstructorInfo> knownBlockImplementations;

        static CompressedDataBlockFactory()
        {
            knownBlockImplementations = new Qualara.Collections.Generic.LinkedDictionary<CompressedDataBlockType, ConstructorInfo>();
            CollectImplementations(typeof(IDao).Assembly);
        }

        private static void CollectImplementations(params Assembly[] assemblies)
        {
            Type[] allImpls = ReflectionUtils.GetAllSubclasses(typeof(ICompressedDataBlock), false, null, assemblies).ToArray();
            CompressedDataBlockTypeAttribute[] attrs;
            CompressedDataBlockType blockType;
            ConstructorInfo ctor;
            foreach (Type implType in allImpls)
            {
                ctor = implType.GetConstructor(Type.EmptyTypes);
                attrs = (CompressedDataBlockTypeAttribute[])implType.GetCustomAttributes(
                    typeof(CompressedDataBlockTypeAttribute), true);
                // Implementations without the attribute are skipped without a warning, and only
                // the first attribute is read.
                if (attrs.Any())
                {
                    blockType = attrs[0].BlockType;
                    if (ctor == null)
                    {
                        Trace.TraceWarning("ICompressedDataBlock implementation " + implType.Name +
                            " does not have a parameterless constructor; skipping it");
                        continue;
                    }
                    // The first class registered for a type wins and later ones are only traced,
                    // so with duplicates the outcome depends on the order GetAllSubclasses
                    // returns.
                    if (knownBlockImplementations.ContainsKey(blockType))
                    {
                        Trace.TraceWarning("ICompressedDataBlock implementation: there's multiple implementation " +
                            "of " + blockType.ToString() + ", latest found in " + implType.Name + ", skipping it");
                        continue;
                    }
                    knownBlockImplementations[blockType] = ctor;
                }
            }
        }

        public static ICompressedDataBlock CreateDataBlock(CompressedDataBlockType type)
        {
            // DataBlocksPack passes type bytes read from a stream, so an unregistered type fails
            // here as a FormatException.
            if (!knownBlockImplementations.TryGetValue(type, out ConstructorInfo ctor))
                throw new FormatException("Unknown data block type: " + type.ToString());
            return (ICompressedDataBlock)ctor.Invoke(ReflectionUtils.EMPTY_ARGS);
        }
    }
}
