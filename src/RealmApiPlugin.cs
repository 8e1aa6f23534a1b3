/*
 * Installs the catalogued hooks only when the opt-in config switch is on and the running game's
 * version and the SHA-256 of its Assembly-CSharp file both pass ApiIdentity.Matches. The resulting
 * installation is kept in a static field, and Shutdown disposes it when the application quits.
 */
using BepInEx;
using BepInEx.Logging;
using System;
using System.Linq;
using System.IO;
using System.Security.Cryptography;
using UnityEngine;
using Obberix.RealmApi.Hooks;

namespace Obberix.RealmApi {
    [BepInPlugin(ApiIdentity.Guid,ApiIdentity.Name,"0.1.1")]
    [BepInProcess("Stolen Realm.exe")]
    public sealed class RealmApiPlugin : BaseUnityPlugin {
        static HookInstallation installation;
        static ManualLogSource log;
        void Awake(){
            log = Logger;
            var enabled = Config.Bind("Safety","EnableHooks",false,
                "Habilitar somente após autorização de teste em jogo; a versão e hash precisam coincidir.");
            if(!enabled.Value){ log.LogInfo("RealmApi 0.1.1: hooks desabilitados por Safety.EnableHooks=false"); return; }
            try {
                // Single throws when no loaded assembly, or more than one, has this name; the
                // catch below logs that and installs nothing.
                var asm = AppDomain.CurrentDomain.GetAssemblies().Single(a=>a.GetName().Name=="Assembly-CSharp");
                string hash;
                // Hashes the file on disk as lowercase two-digit hex per byte, so the 32-byte
                // digest becomes a 64-character string.
                using(var sha=SHA256.Create()) using(var fs=File.OpenRead(asm.Location)) hash=string.Concat(sha.ComputeHash(fs).Select(b=>b.ToString("x2")));
                if(!ApiIdentity.Matches(Application.version,hash)){
                    log.LogError("RealmApi: alvo incompatível; nenhum hook instalado. Application.version="+Application.version+" assembly.sha256="+hash);
                    return;
                }
                installation = HookInstallation.Install(asm, HookCatalog.All,
                    ApiIdentity.Guid, error => log?.LogError(error));
                Application.quitting += Shutdown;
                log.LogInfo("RealmApi 0.1.1: target "+ApiIdentity.GameVersion+" / build-inspecionado "+ApiIdentity.SteamBuildId+"; hooks="
                    +string.Join(",",installation.InstalledIds));
            } catch(Exception ex){ log.LogError("RealmApi: instalação recusada: "+ex); }
        }
        static void Shutdown(){
            try { installation?.Dispose(); }
            catch(Exception ex){ log?.LogError(ex); }
            finally {
                installation=null;
                Application.quitting -= Shutdown;
            }
        }
    }
}
