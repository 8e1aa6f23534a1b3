/*
 * Installs Harmony postfixes on methods resolved from descriptors and forwards each call to
 * RealmHooks.Emit under the descriptor's id. Only one installation can be active at a time. The
 * postfixes read the static active field, so disposing clears it and stops forwarding. Install
 * validates every descriptor before patching, and a failure during patching disposes the partial
 * installation before rethrowing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using Obberix.RealmApi.Hooks;

namespace Obberix.RealmApi
{
    public sealed class HookInstallation : IDisposable
    {
        private static HookInstallation active;
        private readonly Harmony harmony;
        /// <summary>
        /// Maps each patched method to its descriptor id. Notify looks the original method up here,
        /// so calls to methods absent from the map are ignored.
        /// </summary>
        private readonly Dictionary<MethodBase,string> installed=new Dictionary<MethodBase,string>();
        private readonly Action<Exception> report;
        private bool disposed;

        public IReadOnlyCollection<string> InstalledIds=>installed.Values.ToArray();

        private HookInstallation(string owner,Action<Exception> report){
            harmony=new Harmony(owner);
            this.report=report;
        }

        public static HookInstallation Install(Assembly assembly,IEnumerable<HookDescriptor> descriptors,string owner,Action<Exception> report=null){
            if(active!=null)throw new InvalidOperationException("Há uma instalação ativa; remova-a antes de reinstalar");
            if(string.IsNullOrWhiteSpace(owner))throw new ArgumentException("Owner vazio",nameof(owner));
            var resolved=descriptors.Select(d=>(Descriptor:d,Method:d.Resolve(assembly))).ToArray();
            // Rejects descriptors sharing an id or resolving to the same method before anything is
            // patched; a repeated target would also make installed.Add throw.
            if(resolved.Select(x=>x.Descriptor.Id).Distinct().Count()!=resolved.Length||resolved.Select(x=>x.Method).Distinct().Count()!=resolved.Length)throw new ArgumentException("IDs/alvos duplicados");
            // Only two shapes pass: instance methods returning void get VoidPostfix, and static
            // methods returning string get StringPostfix, which takes no __instance.
            foreach(var item in resolved)
                if(!((!item.Descriptor.IsStatic&&item.Descriptor.ReturnType=="System.Void")||(item.Descriptor.IsStatic&&item.Descriptor.ReturnType=="System.String")))throw new NotSupportedException("Formato de postfix não suportado: "+item.Descriptor.Id);
            // active and each installed entry are set before Patch, so a patched method called
            // during installation already reaches Notify.
            var installation=new HookInstallation(owner,report);active=installation;
            try{
                foreach(var item in resolved){
                    installation.installed.Add(item.Method,item.Descriptor.Id);
                    var postfix=typeof(HookInstallation).GetMethod(item.Descriptor.IsStatic?nameof(StringPostfix):nameof(VoidPostfix),BindingFlags.Static|BindingFlags.NonPublic);
                    installation.harmony.Patch(item.Method,postfix:new HarmonyMethod(postfix));
                    var info=Harmony.GetPatchInfo(item.Method);
                    // Confirms the patch is registered under this owner with the chosen postfix;
                    // otherwise the throw leads the catch to unpatch everything.
                    if(info==null||!info.Postfixes.Any(p=>p.owner==owner&&p.PatchMethod==postfix))throw new InvalidOperationException("Owner/postfix ausente: "+item.Descriptor.Id);
                }
                return installation;
            }catch{installation.Dispose();throw;}
        }

        static void VoidPostfix(MethodBase __originalMethod,object __instance,object[] __args)=>Notify(__originalMethod,__instance,__args,null);
        static void StringPostfix(MethodBase __originalMethod,object[] __args,string __result)=>Notify(__originalMethod,null,__args,__result);
        /// <summary>
        /// Reads active into a local once, so a Dispose that nulls the field cannot cause a null
        /// dereference between the check and its use.
        /// </summary>
        static void Notify(MethodBase method,object instance,object[] args,object result){var a=active;if(a!=null&&a.installed.TryGetValue(method,out var id))RealmHooks.Emit(id,instance,args,result,a.report);}
        public void Dispose(){
            // UnpatchAll with this owner's Harmony id removes only its patches. The disposed flag
            // makes repeated calls do nothing.
            if(disposed)return;harmony.UnpatchAll(harmony.Id);disposed=true;installed.Clear();
            // Clears active only if it still refers to this instance, so disposing a stale
            // installation leaves a newer one attached.
            if(ReferenceEquals(active,this))active=null;
        }
    }
}
