/*
 * Locates and loads the asset bundle that sits next to the plugin's own file. Init needs PInfo to
 * be set already, and mainBundle stays null until Init runs.
 */
using System.IO;
using UnityEngine;

namespace PrimordialMithrix.Modules
{
    public static class Assets
    {
        public static AssetBundle mainBundle;

        public const string bundleName = "PrimordialMithrixAssets.bundle";
        public const string assetBundleFolder = "assetbundles";

        public static string AssetBundlePath
        {
            get { return Path.Combine(Path.GetDirectoryName(PrimordialMithrixPlugin.PInfo.Location), bundleName); }
        }

        public static string AssetString
        {
            get { return "Assets/PrimordialMithrixAssets/"; }
        }

        public static void Init()
        {
            // AssetBundle.LoadFromFile returns null when the file is missing, and mainBundle is
            // then left null.
            mainBundle = AssetBundle.LoadFromFile(AssetBundlePath);
        }
    }
}
