/*
 * Collects small shared enums: annotation search categories, results and policies for adding
 * items, list compression modes, and list compressor data types.
 */
namespace NorveRel.Common {
    public enum AnnotSearchCategory {
        GeneName,
        GeneFunction
    }

    public enum AddItemResult {
        OK,
        OUT_OF_ORDER,
        DUPLICATE
    }

    /// <summary>
    /// Chooses how an add treats an existing item: add anyway, fail, update it, or skip it.
    /// </summary>
    public enum AddMode {
        AddAnyway,
        AddOrDie,
        AddOrUpdate,
        AddOrSkip
    }

    public enum ListCompressionMode {
        RAW_LIST,
        UNIQUE_LIST,
        ALL_VALUES_ARE_THE_SAME
    }

    public enum ListCompressorDataType {
        TYPE_UNKNOWN,
        TYPE_BYTE,
        TYPE_CHAR,
        TYPE_SHORT,
        TYPE_USHORT,
        TYPE_INT,
        TYPE_UINT,
        TYPE_LONG,
        TYPE_FLOAT,
        TYPE_DOUBLE,
        TYPE_BYTESTRING,
        TYPE_POSLENLINK,
        TYPE_BOOL
    }
}
