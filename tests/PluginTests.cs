/*
 * Checks plugin startup against a fresh config directory. The first start writes EnableHooks =
 * false and logs that hooks are off. After the file is edited to true, a second start checks the
 * build identity, logs the version and lowercase SHA-256 of the game assembly, and patches
 * nothing. It also checks how ApiIdentity.Matches compares version and hash.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using BepInEx;
using HarmonyLib;
using Obberix.RealmApi;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class PluginTests
{
    [Fact]
    public void StartKeepsHooksOffByDefaultAndRefusesAnUnknownBuild()
    {
        // A new temp directory on each run makes the plugin create its config with defaults.
        Paths.ConfigPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        var config = Path.Combine(Paths.ConfigPath, "com.obberix.realmapi.cfg");
        var log = new StringWriter();
        var console = Console.Out;
        // Plugin log output is captured from the console. The finally block restores it.
        Console.SetOut(log);
        try
        {
            // 1.3.1 is the version that Matches accepts, so the refusal asserted below comes from
            // the assembly hash.
            Application.version = "1.3.1";
            new GameObject("RealmApi").AddComponent<RealmApiPlugin>();
            Assert.Contains("EnableHooks = false", File.ReadAllText(config));
            Assert.Contains("hooks desabilitados por Safety.EnableHooks=false", log.ToString());

            File.WriteAllText(config, File.ReadAllText(config).Replace("EnableHooks = false", "EnableHooks = true"));
            // A new plugin instance reads the edited file on start.
            new GameObject("RealmApi").AddComponent<RealmApiPlugin>();
            string hash;
            using (var sha = SHA256.Create()) using (var file = File.OpenRead(typeof(GUIManager).Assembly.Location))
                hash = string.Concat(sha.ComputeHash(file).Select(b => b.ToString("x2")));
            Assert.Contains("alvo incompatível; nenhum hook instalado. Application.version=1.3.1 assembly.sha256=" + hash,
                log.ToString());
            Assert.False(Harmony.HasAnyPatches("com.obberix.realmapi"));
        }
        finally { Console.SetOut(console); }
    }

    [Fact]
    public void IdentityWantsTheExactVersionAndTheHashInAnyCase()
    {
        // The hash is compared case-insensitively.
        Assert.True(ApiIdentity.Matches("1.3.1", ApiIdentity.AssemblySha256.ToUpperInvariant()));
        // The version must match exactly, so "1.3.10" fails even though it starts with "1.3.1".
        Assert.False(ApiIdentity.Matches("1.3.10", ApiIdentity.AssemblySha256));
        Assert.False(ApiIdentity.Matches("1.3.1", new string('0', 64)));
    }
}
