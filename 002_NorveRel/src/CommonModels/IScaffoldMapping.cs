/*
 * Exposes a scaffold mapping's name, id and direction, its start as int or float, its end, and its
 * length.
 */
using Qualara.Db;
using JetBrains.Annotations;

namespace NorveRel.CommonModels {
    public interface IScaffoldMapping {
        int GetIntStart();
        int GetIntEnd();
        float GetFloatStart();
        float GetLength();
        string Name { get; }
        NumId MappingId { get; }
        bool IsDir { get; }
    }
}
