/*
 * Declares empty PropertyAttribute markers. They carry no data, so any effect comes only from code
 * that checks for them.
 */
using UnityEngine;

namespace ALDAREX {
    public class ELSoundManagerLineAttribute : PropertyAttribute
    {

    }
    
    public class ReadOnlyAttribute : PropertyAttribute
    {

    }

    public class AssetPathAttribute : PropertyAttribute
    {
        
    }

    public class AssetFileNameAttribute : PropertyAttribute
    {

    }

    public class AssetFolderAttribute : PropertyAttribute
    {
        
    }

}
