/*
 * Serializable insertion settings that reuse ActivityProcessTypeField unchanged, adding no
 * members.
 */
using System;
using CECommon.Settings;

namespace CEActFileInsertion.Settings
{
    [Serializable]
    public class FileInsertionTypeField:ActivityProcessTypeField
    {
    }
}
