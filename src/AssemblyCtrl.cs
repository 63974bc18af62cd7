/*
 * Declares the launcher version string as a constant in each of two classes, both holding the same
 * value.
 */
using System;

namespace SuperMap.RealEstate.Launcher
{
    class AssemblyCtrl
    {
        /// <summary>
        /// 版本号
        /// </summary>
        public const string Version = "4.0.14.67";
    }

    class AssemblyVersionCtrl
    {
        /// <summary>
        /// 版本号
        /// </summary>
        public const string Version = "4.0.14.67";
    }
}
