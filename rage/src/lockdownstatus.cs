using System;
using System.Collections.Generic;
using System.Xml;
using System.Net;
using System.Text.RegularExpressions;

namespace rage
{
    public class audLockdownStatus
    {
        public enum LockdownStatus
        {
            NotInLockdown,
            InLockdown,
            InCriticalLockdown
        }
        private readonly string _triggerUrl;
        private readonly string _branch;


        public audLockdownStatus(string triggerUrl, string branch)
        {
            _triggerUrl = triggerUrl;
            _branch = branch;
        }

        public audLockdownStatus(XmlNode node = null)
        {
            if (node == null)
            {
                _triggerUrl = null;
                _branch = null;
                return;
            }

            foreach (XmlNode childNode in node.ChildNodes)
            {
                switch (childNode.Name.ToLower())
                {
                    case "triggerurl":
                        _triggerUrl = childNode.InnerText;
                        break;
                    case "branch":
                        _branch = childNode.InnerText;
                        break;
                }
            }

            if (String.IsNullOrEmpty(_triggerUrl) || String.IsNullOrEmpty(_branch))
            {
                throw new Exception("Both TriggerUrl and Branch need be set in LockdownStatusTrigger");
            }
        }

        public LockdownStatus GetDevAssetsLockdownStatus()
        {
            return GetCurrentLockDownStatus("devAssets");
        }

        public LockdownStatus GetCurrentLockDownStatus(string branch = null)
        {    
            try
            {
                var client = new WebClient();
                // This bit is necessary to verify against DFS
                client.UseDefaultCredentials = true;
                // We want to check the lockdown status of the current branch's assets
                string triggerJson = client.DownloadString(_triggerUrl);
                // We're going to build up a dictionary of the information
                Dictionary<string, string> triggerInfo = new Dictionary<string, string>();
                foreach (string keyValue in triggerJson.Replace("{", string.Empty).Replace("}", string.Empty).Replace(" ",string.Empty).Split(','))
                {
                    var splitKeysValue = keyValue.Split(':');
                    triggerInfo[RemoveSpecialCharacters(splitKeysValue[0])] = RemoveSpecialCharacters(splitKeysValue[1]);
                }
                // Most of the time we want the CurrentBranch lockdown details but not all projects follow this so need provision for another branch
                if (String.IsNullOrEmpty(branch))
                {
                    // Let's figure out what the lockdown status is!
                    switch (triggerInfo[_branch])
                    {
                        case "INCRITICALLOCKDOWN":
                            return LockdownStatus.InCriticalLockdown;
                        case "INLOCKDOWN":
                            return LockdownStatus.InLockdown;
                        case "NOTINLOCKDOWN":
                            return LockdownStatus.NotInLockdown;
                        default:
                            throw new Exception("Lockdown status " + triggerInfo[_branch] + " not recognised");
                    }
                }
                // Some projects use multiple build branches, so they need a way to obtain a lockdown status for something other than the BUILD_BRANCH
                else
                {
                    switch (triggerInfo[branch])
                    {
                        case "INCRITICALLOCKDOWN":
                            return LockdownStatus.InCriticalLockdown;
                        case "INLOCKDOWN":
                            return LockdownStatus.InLockdown;
                        case "NOTINLOCKDOWN":
                            return LockdownStatus.NotInLockdown;
                        default:
                            throw new Exception("Lockdown status " + triggerInfo[branch] + " not recognised");
                    }
                }
            }
            catch (Exception exception)
            {
                // Any problem reading or interpreting the trigger is passed on, so it is never taken for not in lockdown
                throw new Exception("Lockdown status could not be read from " + _triggerUrl + ": " + exception.Message, exception);
            }
        }
        public static string RemoveSpecialCharacters(string str)
        {
            return Regex.Replace(str, "[^a-zA-Z0-9_.]+", "", RegexOptions.Compiled);
        }


    }
}
