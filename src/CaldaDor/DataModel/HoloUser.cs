/*
 * Models a user as the server returns it, with role-name constants and lists of the roles allowed
 * for each feature. Extension methods decide access. Every feature check goes through
 * isInAllowedList. For a collab project, that method requires write permission and then matches
 * the project's feature and creator roles. Otherwise it matches one of the user's role lists
 * (subscrRoles, activeRoles or activated), chosen by each check. One shared role string is enough
 * for a match. Ownership is decided separately, from the creator id or from an owner permission in
 * the project's current-user rights.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CaldaDor.DataModel
{
    [Serializable]
    public class HoloUserResponse
    {
        public string status;
        [Obsolete("Use error_v2 instead, which contains a more fine-grained error type")]
        public string error;
        public string error_v2;
        public HoloUser data;
    }

    /// <summary>
    /// Field names mirror the server's JSON. The role lists subscrRoles, activeRoles and activated
    /// are the fields read by the checks in HoloUserExtensions.
    /// </summary>
    [Serializable]
    public class HoloUser
    {
        public string phone;
        [Obsolete("not filled by backend anymore", true)]
        public List<long> projectIds;
        public int userLeftPaidProjectCount;
        public int userRoles;
        public string mailAddress;
        public string name;
        public string userId;
        public string providerId;
        public string companyName;
        /// <summary>
        /// how many of the projects marked as paid this user has paid for
        /// </summary>
        public int userPaidProjectCount;
        /// <summary>
        /// e.g. user_role_trial -> this is stored in server database as well in a list
        /// with name user.subscrRoles
        /// </summary>
        [Obsolete("the server will now store the same information in the user.activeRoles field as well")]
        public List<string> subscrRoles;

        /// <summary>
        /// the new roles that will be used from now on, per sprint5 these roles will be
        /// stored in the db as well as the user.subscrRoles
        /// </summary>
        public List<string> activeRoles;

        public List<string> inactiveRoles;

        /// <summary>
        /// Read only by isTrialPlanJustActivated and isMultiSheetPlanJustActivated, which match it
        /// against trialPlan and multiSheetTrialPlan.
        /// </summary>
        public List<string> activated;
   
        /// <summary>
        //'IndustriFocusType': 'None',
        //'IndustriFocusType': 'Construction',
        //'IndustriFocusType': 'RealEstate',
        //'IndustriFocusType': 'Architecture',
        //'IndustriFocusType': 'Other',
        /// </summary>
        public List<string> industrieFocuses;
        [Obsolete] public int premiumPointsUsed;
        public string profileImageUrl;
        //account creation date. doesnt exists in user - only in auth
        public DateTime accountCreationDate;
        public string companyUrl;
        [Obsolete] public long lastPremiumPointsTimeStamp;
        [Obsolete] public List<string> awards;
        //maybe obsolete since a long time - when user goes from free to trial for the first time, his project gets upgraded and the fueFlags gets set
        public string fueFlags;
        [Obsolete] public int premiumPointsAvailable;
        public int sqrftLeft;
        public int sqrftTotal;
        public int sqrftUsed;
        public int defaultProjectCount;

        /// <summary>
        /// for collabserver it would be necessary to know if its an zenterio or enscape or whatever user
        /// but currently still only used for zenterio certified companies
        /// </summary>
        public static List<string> ZenterioUserRole = new List<string>()
        {
            PRO_USER,
            BUSINESS_USER,
            BUSINESS_PLUS_USER,
        };

        /// <summary>
        /// Role names are compile-time constants, so the static lists can use them whatever the
        /// declaration order. The checks compare these strings exactly, including case.
        /// </summary>
        public const string TRIAL_USER = "user_role_trial";
        public const string INACTIVE_USER = "user_role_inactive";
        public const string BASIC_USER = "user_role_basic";
        public const string REAL_ESTATE_USER = "user_role_real_estate";
        public const string CONSTRUCTION_USER = "user_role_construction";
        public const string STARTER_USER = "user_role_starter";
        public const string PRO_USER = "user_role_pro";
        public const string BUSINESS_USER = "user_role_business";
        public const string BUSINESS_PLUS_USER = "user_role_business_plus";

        /// <summary>
        /// Appears only in allowedRolesMultiFloorplan and multiSheetTrialPlan. On its own it passes
        /// multiFloorplanAllowed and the multi-sheet trial checks, but no other feature check.
        /// </summary>
        public const string TRIAL_USER_MULTI_SHEET = "user_role_feat_floorplan_multi";

        public const string FIELDMANAGER_USER_FEATURE = "user_role_feat_fm";
        public const string FIELDMANAGER_USER = "user_role_fm";
        public const string FIELDMANAGER_USER_TRIAL = "user_role_fm_trial";

        /// <summary>
        /// on the Angular side:
        /// 'user_role_basic', 
        /// </summary>
        public static List<string> allowedRolesUnlisted = new List<string>()
        {
            TRIAL_USER,
            REAL_ESTATE_USER,
            CONSTRUCTION_USER,
            PRO_USER,
            BUSINESS_USER,
            BUSINESS_PLUS_USER,
            FIELDMANAGER_USER_FEATURE,
            FIELDMANAGER_USER,
            FIELDMANAGER_USER_TRIAL
        };

        /// <summary>
        /// These role lists are public, static and mutable. Adding or removing a role at runtime
        /// changes the result of every check that reads the list, for all users.
        /// </summary>
        public static List<string> allowedRolesPrivateFeature = new List<string>()
        {
            TRIAL_USER,
            CONSTRUCTION_USER,
            BUSINESS_USER,
            BUSINESS_PLUS_USER,
            FIELDMANAGER_USER_FEATURE,
            FIELDMANAGER_USER,
            FIELDMANAGER_USER_TRIAL
        };

        /// <summary>
        /// Holds the same five roles as allowedRolesTimeTravel, but as a separate list object, so
        /// editing one leaves the other unchanged.
        /// </summary>
        public static List<string> allowedRolesMeasurement = new List<string>()
        {
            TRIAL_USER,
            CONSTRUCTION_USER,
            FIELDMANAGER_USER_FEATURE,
            FIELDMANAGER_USER,
            FIELDMANAGER_USER_TRIAL
        };

        public static List<string> allowedRolesTimeTravel = new List<string>()
        {
            TRIAL_USER,
            CONSTRUCTION_USER,
            FIELDMANAGER_USER_FEATURE,
            FIELDMANAGER_USER,
            FIELDMANAGER_USER_TRIAL
        };

        /// <summary>
        /// Adds TRIAL_USER_MULTI_SHEET and REAL_ESTATE_USER to the measurement roles. A user whose
        /// only role is user_role_real_estate passes multiFloorplanAllowed but fails
        /// measurementAllowed and timetravelAllowed.
        /// </summary>
        public static List<string> allowedRolesMultiFloorplan = new List<string>()
        {
            TRIAL_USER_MULTI_SHEET,
            TRIAL_USER,
            REAL_ESTATE_USER,
            CONSTRUCTION_USER,
            FIELDMANAGER_USER_FEATURE,
            FIELDMANAGER_USER,
            FIELDMANAGER_USER_TRIAL
        };

        /// <summary>
        /// Matched by isOldPlanUser. Three of these four roles also make up ZenterioUserRole.
        /// </summary>
        public static List<string> oldPlans = new List<string>()
        {
            STARTER_USER,
            BUSINESS_USER,
            BUSINESS_PLUS_USER,
            PRO_USER
        };

        /// <summary>
        /// both trial plans, on singlesheet/multisheet
        /// </summary>
        internal static List<string> trialPlan = new List<string>()
        {
            TRIAL_USER,
            FIELDMANAGER_USER_TRIAL
        };

        /// <summary>
        /// FIELDMANAGER_USER_TRIAL is in both trial lists, so a user holding it passes isOnTrial if
        /// it is in subscrRoles and isOnMultiSheetTrialPlan if it is in activeRoles.
        /// </summary>
        internal static List<string> multiSheetTrialPlan = new List<string>()
        {
            TRIAL_USER_MULTI_SHEET,
            FIELDMANAGER_USER_TRIAL
        };

        /// <summary>
        /// Checked only by hasCollabPlan, and only against activeRoles.
        /// </summary>
        internal static List<string> collaborationPlan = new List<string>()
        {
            FIELDMANAGER_USER_FEATURE,
            FIELDMANAGER_USER,
            FIELDMANAGER_USER_TRIAL,
        };

        public override string ToString()
        {
            return "User " + name + "(userId=" + userId + ")";
        }

        /// <summary>
        /// Forwards to unlistedAllowed, so a collab project p follows the project-role rule.
        /// Without a project, only the user's subscrRoles count.
        /// </summary>
        [Obsolete("use .unlistedAllowed() instead, all premium user roles can created unlisted projects, thats why this methods works")]
        public bool isAllowedToCreateUnlistedProjects(Project p = null)
        {
            return this.unlistedAllowed(p);
        }
    }

    /// <summary>
    /// Each check reads a role list from user before calling isInAllowedList, so user must not be
    /// null. The exceptions are isInactiveUser and isOwnerOf, which test for null themselves.
    /// </summary>
    public static class HoloUserExtensions
    {
        /// <summary>
        /// collab projects are checked against the roles of the project,
        /// all other projects against the given roles of the user
        /// </summary>
        private static bool isInAllowedList(this HoloUser user, List<string> allowedRolesForFeature, List<string> userRoles, Project p)
        {
            // A null or empty allowed list denies the feature before any roles are looked at.
            if (CollectionExtensions.isNullOrEmpty(allowedRolesForFeature))
            {
                return false;
            }

            // For a collab project the user's own roles are ignored. Write permission is required
            // first, and then the project's roles decide.
            if (p != null && HoloModelExtensions.isCollabProject(p))
            {
                if (!HoloModelExtensions.hasWritePermission(p, user))
                {
                    return false;
                }

                // Merges featureRoles and creatorRoles, skipping either one when it is null or
                // empty. For example, featureRoles [user_role_unknown] plus creatorRoles
                // [user_role_real_estate] passes unlistedAllowed but fails measurementAllowed.
                var projectRoles = new List<string>();
                if (!CollectionExtensions.isNullOrEmpty(p.featureRoles))
                {
                    projectRoles.AddRange(p.featureRoles);
                }
                if (!CollectionExtensions.isNullOrEmpty(p.creatorRoles))
                {
                    projectRoles.AddRange(p.creatorRoles);
                }
                return hasAtLeastOneAllowedRole(allowedRolesForFeature, projectRoles);
            }

            // With no project or a non-collab project, the role list chosen by the caller decides.
            // The same user can therefore pass one check and fail another that uses the same
            // allowed list: isOnTrial reads subscrRoles, while isTrialPlanJustActivated reads
            // activated.
            return hasAtLeastOneAllowedRole(allowedRolesForFeature, userRoles);
        }

        /// <summary>
        /// Scans the roles in order and returns true at the first one found in the allowed list. A
        /// null or empty rolesToCheck gives false, and duplicate roles make no difference.
        /// </summary>
        private static bool hasAtLeastOneAllowedRole(List<string> allowedRolesForFeature, List<string> rolesToCheck)
        {
            if (CollectionExtensions.isNullOrEmpty(rolesToCheck))
            {
                return false;
            }

            foreach (var role in rolesToCheck)
            {
                if (allowedRolesForFeature.Contains(role))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reads subscrRoles, as do every feature check through isOnTrial.
        /// </summary>
        public static bool unlistedAllowed(this HoloUser user, Project p)
        {
            return isInAllowedList(user, HoloUser.allowedRolesUnlisted, user.subscrRoles, p);
        }

        public static bool timetravelAllowed(this HoloUser user, Project p)
        {
            return isInAllowedList(user, HoloUser.allowedRolesTimeTravel, user.subscrRoles, p);
        }

        public static bool multiFloorplanAllowed(this HoloUser user, Project p)
        {
            return isInAllowedList(user, HoloUser.allowedRolesMultiFloorplan, user.subscrRoles, p);
        }

        public static bool measurementAllowed(this HoloUser user, Project p)
        {
            return isInAllowedList(user, HoloUser.allowedRolesMeasurement, user.subscrRoles, p);
        }

        public static bool privateProjAllowed(this HoloUser user, Project p)
        {
            return isInAllowedList(user, HoloUser.allowedRolesPrivateFeature, user.subscrRoles, p);
        }

        public static bool isOldPlanUser(this HoloUser user, Project p)
        {
            return isInAllowedList(user, HoloUser.oldPlans, user.subscrRoles, p);
        }

        internal static bool isOnTrial(this HoloUser user, Project p)
        {
            return isInAllowedList(user, HoloUser.trialPlan, user.subscrRoles, p);
        }

        /// <summary>
        /// Reads activeRoles, unlike isOnTrial, which reads subscrRoles.
        /// </summary>
        internal static bool isOnMultiSheetTrialPlan(this HoloUser user, Project p)
        {
            return isInAllowedList(user, HoloUser.multiSheetTrialPlan, user.activeRoles, p);
        }

        /// <summary>
        /// Because p defaults to null, only the activated list counts unless a collab project is
        /// passed in.
        /// </summary>
        internal static bool isTrialPlanJustActivated(this HoloUser user, Project p = null)
        {
            return isInAllowedList(user, HoloUser.trialPlan, user.activated, p);
        }

        internal static bool isMultiSheetPlanJustActivated(this HoloUser user, Project p = null)
        {
            return isInAllowedList(user, HoloUser.multiSheetTrialPlan, user.activated, p);
        }

        /// <summary>
        /// A null user counts as not inactive. A user is inactive only when activeRoles and
        /// subscrRoles are both null or empty, so one role in either list makes them active.
        /// inactiveRoles is not read here.
        /// </summary>
        internal static bool isInactiveUser(this HoloUser user)
        {
            return
                user != null &&
                CollectionExtensions.isNullOrEmpty(user.activeRoles) &&
                CollectionExtensions.isNullOrEmpty(user.subscrRoles);
        }

        /// <summary>
        /// The user created the project, or the server names them its owner.
        /// </summary>
        public static bool isOwnerOf(this HoloUser user, Project p)
        {
            // A null user, a null project or an empty userId means not owner, even when creatorId
            // is empty as well.
            if (user == null || p == null || StringExtensions.isNullOrEmpty(user.userId))
            {
                return false;
            }
            var rights = p.currentUserRights;
            // The user is owner if userId equals creatorId, or if the rights belong to this same
            // user and include the owner permission "*". Read or write permission alone does not
            // make an owner.
            return user.userId == p.creatorId ||
                   (rights != null && rights.userId == user.userId && rights.permissions != null && rights.permissions.Contains(Project.PERMISSION_OWNER));
        }

        /// <summary>
        /// Passes no project, so the collab branch is skipped and only activeRoles counts.
        /// </summary>
        internal static bool hasCollabPlan(this HoloUser user)
        {
            return isInAllowedList(user, HoloUser.collaborationPlan, user.activeRoles, null);
        }
    }
}
