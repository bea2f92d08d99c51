using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ProtoBuf.Meta;

namespace EvtaTo.Util
{
    /// <summary>
    /// Applies every concrete <see cref="ProtoConfigurator"/> of the given assemblies to a
    /// protobuf model, each once, in the order of the assemblies and then of the type names.
    /// </summary>
    public class AutoProtoConfigurator
    {
        private readonly IEnumerable<Assembly> assemblies;

        public AutoProtoConfigurator(IEnumerable<Assembly> assemblies)
        {
            this.assemblies = assemblies;
        }

        public void Configure(RuntimeTypeModel model)
        {
            var configurators = assemblies.Distinct()
                .SelectMany(a => a.GetTypes().Where(t => typeof(ProtoConfigurator).IsAssignableFrom(t) && !t.IsAbstract)
                                  .OrderBy(t => t.FullName));
            foreach (var type in configurators)
                ((ProtoConfigurator) Activator.CreateInstance(type)).Configure(model);
        }
    }
}
