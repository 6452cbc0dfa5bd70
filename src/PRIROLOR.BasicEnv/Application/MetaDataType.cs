/*
 * Kinds of metadata field, with Undefined as the default zero value.
 */
using System;


namespace PRIROLOR.BasicEnv.Application
{
    public enum MetaDataType
    {
        Undefined,
        Text,
        PickList,
        Number,
        Index
    };
}
