/*
 * Runs once when the plugin starts. It loads the embedded asset bundle, registers the suit name
 * with the body replacement type, and applies any Harmony patch classes in this assembly. The
 * bundle is loaded before registration because the replacement types read their prefabs from
 * Assets.MainAssetBundle.
 */
using BepInEx;
using HarmonyLib;
using ModelReplacement;
using BepInEx.Configuration;
using System.IO;
using System.Reflection;
using UnityEngine;
using System;

namespace RosuneModel
{
    [BepInPlugin(modGUID, modName, modVersion)]
    [BepInDependency("meow.ModelReplacementAPI", BepInDependency.DependencyFlags.HardDependency)]
    public class Plugin : BaseUnityPlugin {
        public const string modGUID = "com.exampleauthor.rosunemodel";
        public const string modName = "RosuneModel";
        public const string modVersion = "1.0.0";

        private void Awake() {

            Assets.PopulateAssets();
            ModelReplacementAPI.RegisterSuitModelReplacement("RosuneSuit", typeof(MRROSUNEMODEL));


            Harmony harmony = new Harmony(modGUID);
            harmony.PatchAll();

            Logger.LogInfo("Plugin com.sampledev.rosunemodel is loaded!");
        }
    }
    public static class Assets {
        /// <summary>
        /// Spaces in the assembly name become underscores to form the resource name, so an assembly
        /// named "Rosune Model" would look up "Rosune_Model.rosunemodel".
        /// </summary>
        private static string GetAssemblyName() => Assembly.GetExecutingAssembly().GetName().Name.Replace(" ", "_");
        public static string mainAssetBundleName = "rosunemodel";
        public static AssetBundle MainAssetBundle = null;
        public static void PopulateAssets() {
            // The bundle is loaded only once, and later calls reuse it.
            if(MainAssetBundle == null) {
                Console.WriteLine(GetAssemblyName() + "." + mainAssetBundleName);
                using(Stream str = Assembly.GetExecutingAssembly().GetManifestResourceStream(GetAssemblyName() + "." + mainAssetBundleName)) {
                    MainAssetBundle = AssetBundle.LoadFromStream(str);
                }
            }
        }
    }
}
