/*
 * Keeps Windows Firewall entries for a browser executable, all filed under one fixed rule name,
 * through COM firewall objects created by ProgID. Adding an executable first tears down every rule
 * with that name and re-creates those whose executables still exist. It then registers the given
 * executable if it was not among those restored. Registration puts the executable on the legacy
 * authorized-applications list. For each matching advanced rule, it then enables that rule for the
 * private profile and adds a blocking copy for the public profile. Lookups only read the rule
 * list, and most failures are logged or swallowed rather than thrown.
 */
using System;
using System.IO;
using NetFwTypeLib;
using IxneVia.Client.CommonUtils.Logging;
using System.Collections.Generic;
using System.Reflection;

namespace AllaRel
{
    /// <summary>
    /// FirewallHelper exposes public functions to manage Ixnevia browser firewall rule.
    /// </summary>
    public class FirewallHelper
    {
        /// <summary>
        /// Shared name for the authorized-application entry and every advanced rule this class
        /// creates, finds or deletes; HasRule and RemoveApplicationRules match it exactly, while
        /// AddApplicationRules ignores case.
        /// </summary>
        private const string kIxneviaBrowserApplication = "IxneviaBrowser";
        private static readonly ILogger _logger = LogHelper.GetLogger();

        /// <summary>
        /// Used to add Ixnevia browser rule.
        /// </summary>
        /// <param name="path">Ixnevia browser path.</param>
        public static void AddApplication(string path)
        {
            // Runs before the path checks, so existing rules are torn down and re-created even
            // when the call then returns early; the returned set holds the executable paths that
            // were restored.
            var existingApp = RemoveApplicationRules(false);
            try
            {
                if (string.IsNullOrEmpty(path))
                {
                    _logger.LogInfo("missing FW file path");
                    return;
                }

                // use exe path if provided.
                path = GetAltanixBrowserPath(path);

                // Because empty paths have already returned, the fallback in GetAltanixBrowserPath
                // only replaces a non-empty path that is not a file; the fallback path may itself
                // be missing, which is caught here.
                if (!File.Exists(path))
                {
                    _logger.LogError($"Fail to apply firewall rule. file not found:{path}");
                    return;
                }

                // Skips a second registration when the restore step already re-added this path;
                // the HashSet compares case-sensitively, so a path differing only in case is added
                // again.
                if (!existingApp.Contains(path))
                {
                    AddApplicationRules(kIxneviaBrowserApplication, path);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"error apply firewall rule for {path}.", ex);
            }
        }

        /// <summary>
        /// Used to check whether there is a Ixnevia browser rule.
        /// </summary>
        public static bool HasRuleForCurrentProcess()
        {
            // Null when the main module cannot be read, which HasRule turns into false.
            string? path = System.Diagnostics.Process.GetCurrentProcess()?.MainModule?.FileName;
            return HasRule(path);
        }

        /// <summary>
        /// Used to check whether there is a Ixnevia browser rule for the given path.
        /// </summary>
        public static bool HasRule(string path)
        {
            try
            {
                if (string.IsNullOrEmpty(path))
                {
                    return false;
                }

                INetFwPolicy2 firewallPolicy = (INetFwPolicy2)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwPolicy2"));

                var rules = firewallPolicy.Rules;

                foreach (INetFwRule rule in rules)
                {
                    // The rule name must match exactly, while the application path below is
                    // compared ignoring case.
                    if (rule.Name != kIxneviaBrowserApplication)
                    {
                        continue;
                    }
                    if (rule.ApplicationName.Equals(path, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any COM failure is logged and the check reports false rather than throwing.
                _logger.LogWarningEx("Check firewall rule Ixnevia browser rule error", ex);
            }

            return false;
        }

        /// <summary>
        /// Remove all Ixnevia browser rules.
        /// </summary>
        public static HashSet<string> RemoveApplicationRules(bool removeAllRules = true)
        {
            var ruleSet = new HashSet<string>();
            try
            {
                INetFwMgr firewallMgr = (INetFwMgr)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwMgr"));
                // Drops the legacy authorized-application entry before the advanced rules are
                // handled.
                firewallMgr.LocalPolicy.CurrentProfile.AuthorizedApplications.Remove(kIxneviaBrowserApplication);
                INetFwPolicy2 firewallPolicy = (INetFwPolicy2)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwPolicy2"));

                // With the default true, nothing is collected, so the set stays empty and no rule
                // is restored afterwards.
                if (!removeAllRules)
                {
                    foreach (INetFwRule rule in firewallPolicy.Rules)
                    {
                        if (rule.Name != kIxneviaBrowserApplication)
                        {
                            continue;
                        }

                        // Only rules whose executable still exists are remembered, so rules for
                        // deleted executables are removed for good.
                        if (File.Exists(rule.ApplicationName))
                        {
                            ruleSet.Add(rule.ApplicationName);
                        }
                    }
                }

                RemoveAllRules(firewallPolicy);
            }
            catch (Exception ex)
            {
                _logger.LogWarningEx("Remove Ixnevia browser rule error", ex);
            }

            // shouldn't be removed
            foreach (var app in ruleSet)
            {
                try
                {
                    // Runs even if removal failed part way, re-creating each remembered
                    // executable's rules; a failure for one path is logged and the remaining paths
                    // are still processed.
                    AddApplicationRules(kIxneviaBrowserApplication, app);
                }
                catch (Exception ex)
                {
                    _logger.LogWarningEx($"restore application '{app}' rule error", ex);
                }
            }
            return ruleSet;
        }

        /// <summary>
        /// Remove all rules.
        /// </summary>
        private static void RemoveAllRules(INetFwPolicy2 firewallPolicy)
        {
            try
            {
                INetFwRule? rule = null;
                // Repeatedly fetches a rule by the shared name and removes it until none is
                // returned; if Item throws instead, the empty catch below ends the loop.
                while ((rule = firewallPolicy.Rules.Item(kIxneviaBrowserApplication)) != null)
                {
                    firewallPolicy.Rules.Remove(rule.Name);
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Return the ixnevia browser exe path.
        /// </summary>
        /// <param name="path">Path to Ixnevia browser. If null or non an existing file. Retrieved from current path.</param>
        private static string GetAltanixBrowserPath(string path)
        {
            try
            {
                // Throwing here only routes a missing or nonexistent path into the catch, which
                // builds the fallback path.
                if (string.IsNullOrEmpty(path) || !File.Exists(path))
                {
                    throw new Exception();
                }
            }
            catch
            {
                var currentAssembly = Assembly.GetExecutingAssembly();
                path = Path.Combine(new FileInfo(currentAssembly.Location).Directory.FullName, Path.Combine(currentAssembly.GetName().Version.ToString(), "IxneviaBrowser.exe"));
            }

            return path;
        }

        /// <summary>
        /// Used to add Ixnevia browser rule to firewall.
        /// </summary>
        /// <param name="name">The name of the rule to be added.</param>
        /// <param name="path">The path of the rule to be added.</param>
        private static void AddApplicationRules(string name, string path)
        {
            // first we'll add the app to Authorized Applications
            INetFwMgr firewallMgr = (INetFwMgr)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwMgr"));
            var currentProfile = firewallMgr.LocalPolicy.CurrentProfile;
            currentProfile.AuthorizedApplications.Remove(name);

            INetFwAuthorizedApplication appToAuthorize = (INetFwAuthorizedApplication)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwAuthorizedApplication"));

            appToAuthorize.Name = name;
            appToAuthorize.ProcessImageFileName = path;
            // Authorizes the executable for any remote scope, in the current profile only.
            appToAuthorize.Scope = NET_FW_SCOPE_.NET_FW_SCOPE_ALL;
            appToAuthorize.Enabled = true;
            currentProfile.AuthorizedApplications.Add(appToAuthorize);

            // modify existing rules on temporary change
            INetFwPolicy2 firewallPolicy = (INetFwPolicy2)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwPolicy2"));

            // Matching rules are gathered first so that firewallPolicy.Rules is not changed while
            // it is still being enumerated.
            var exist = new List<INetFwRule>();

            var rules = firewallPolicy.Rules;

            foreach (INetFwRule rule in rules)
            {
                if (rule.Name.Equals(kIxneviaBrowserApplication, StringComparison.OrdinalIgnoreCase) &&
                    rule.ApplicationName.Equals(path, StringComparison.OrdinalIgnoreCase))
                {
                    rule.Enabled = true;
                    // Each match is narrowed to the private profile, with its other settings kept.
                    rule.Profiles = (int)NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PRIVATE;
                    exist.Add(rule);
                }
            }

            var icfRuleType = Type.GetTypeFromProgID("HNetCfg.FWRule");
            // Each copy keeps the original's name, program, service, protocol, ports, remote
            // addresses and direction, but is limited to the public profile with a block action.
            // The program thus ends up with a private-profile rule plus a public-profile block. A
            // copy that fails to build or add is skipped silently.
            exist.ForEach((r) =>
            {
                try
                {
                    INetFwRule icfRule = (INetFwRule)Activator.CreateInstance(icfRuleType);
                    icfRule.Name = r.Name;
                    icfRule.Description = r.Description;
                    icfRule.ApplicationName = r.ApplicationName;
                    icfRule.serviceName = r.serviceName;
                    icfRule.Protocol = r.Protocol;
                    icfRule.LocalPorts = r.LocalPorts;
                    icfRule.RemotePorts = r.RemotePorts;
                    icfRule.RemoteAddresses = r.RemoteAddresses;
                    icfRule.Direction = r.Direction;
                    icfRule.Profiles = (int)NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PUBLIC;
                    icfRule.Action = NET_FW_ACTION_.NET_FW_ACTION_BLOCK;
                    firewallPolicy.Rules.Add(icfRule);
                }
                catch
                {
                }
            });
        }
    }
}
