/*
 * Wraps a 64-bit integer that serves as a set of bit flags from the ATTRIBUTES enum. A mask starts
 * from one flag or a raw integer. Flags are then added with bitwise OR, cleared with AND against
 * the inverted flag, and tested with AND. AttributeValue reads or replaces the whole mask at once.
 */
using System;

namespace KHelperFunctions
{
    public class Attributes
    {
        /// <summary>
        /// Holds the combined flag bits; every method reads or updates only this field.
        /// </summary>
        private Int64 m_attribute;

        /// <summary>
        /// Each value is a distinct power of two, so each flag owns one bit and several can be held
        /// together.
        /// </summary>
        public enum ATTRIBUTES
        {
            PREVENT_PROFILE_CHANGE = 1,
            HIDE_ADD_ROLES_BUTTON = 2,
            RIGHTS_ALLOW_PORTAL_ACCESS = 4,
            RIGHTS_ALLOW_RESET_ADMIN_PASSWORD = 8,
            RIGHTS_ALLOW_MANAGE_IDENTITY = 16,
            RIGHTS_ALLOW_MANAGE_DOMAINS = 32,
            RIGHTS_ALLOW_MANAGE_CONFIGURATION = 64,
            USER_LOGGED_IN_AS_ROLE_CORPORATE_ADMIN = 128,
            INDIVIDUAL_GEO_FENCE_AVAILABLE = 256,
            CORPORATE_USER_ADDONS_ALLOW_DIGITAL_SIGNATURE = 512,
            CORPORATE_USER_ADDONS_ALLOW_CHANGE_OF_INVITE_MODEL = 1024,
            CORPORATE_USER_ADDONS_ALLOW_OUTLOOK_ONLY_MARK_FOR_ENCRYPTION = 2048,
            CORPORATE_USER_ADDONS_ALLOW_OUTLOOK_REVIEW_ATTACHMENTS_WITH_SECONDARY_PASSWORD = 4096,
            CORPORATE_USER_ADDONS_ALLOW_OUTLOOK_VALID_FROM_FUNCTIONALITY = 8192,
            CORPORATE_USER_ADDONS_ALLOW_REVOKE_CAPABILITY = 16384,
            CORPORATE_USER_ADDONS_ALLOW_SECURE_SIGN_CAPABILITY = 32768,
            CORPORATE_USER_ADDONS_ALLOW_ADDITIONAL_AUTHENTICATION_OPTION = 65536,
            CORPORATE_USER_ADDONS_ALLOW_ADD_USER_DIRECT = 131072,
            CORPORATE_USER_ADDONS_ALLOW_GROUP_DEFINITION = 262144,
            CORPORATE_USER_ADDONS_ALLOW_GROUP_DEFINITION_SAU = 524288,
            CORPORATE_USER_ADDONS_ALLOW_GROUP_DEFINITION_AU = 1048576
        }
        public Int64 AttributeValue
        {
            get
            {
                return m_attribute;
            }
            set
            {
                m_attribute = value;
            }
        }

        public Attributes(ATTRIBUTES attribute)
        {
            m_attribute = Convert.ToInt64(attribute);
        }

        /// <summary>
        /// A negative Int32 is sign-extended, so bits above 31 come out set as well.
        /// </summary>
        public Attributes(Int32 attribute)
        {
            m_attribute = attribute;
        }

        public void fnSetAttribute(ATTRIBUTES attribute)
        {
            Int64 i64attribute = Convert.ToInt64(attribute);
            // OR leaves other bits unchanged, and setting a flag that is already set changes
            // nothing.
            m_attribute |= i64attribute;
        }

        /// <summary>
        /// For example, mask 11 reset with HIDE_ADD_ROLES_BUTTON (2) is ANDed with ~2 and gives 9.
        /// Clearing an unset flag leaves the mask as it was.
        /// </summary>
        public void fnResetAttribute(ATTRIBUTES attribute)
        {
            Int64 i64attribute = Convert.ToInt64(attribute);
            i64attribute = ~i64attribute;
            m_attribute &= i64attribute;
        }

        public bool fnGetAttribute(ATTRIBUTES attribute)
        {
            bool boolRetVal = false;

            Int64 i64attribute = Convert.ToInt64(attribute);

            // With mask 5, RIGHTS_ALLOW_PORTAL_ACCESS (4) gives 5&4=4, which is true, and
            // HIDE_ADD_ROLES_BUTTON (2) gives 0, which is false.
            if ((m_attribute & i64attribute) == i64attribute)
            {
                boolRetVal = true;
            }
            else
            {
                boolRetVal = false;
            }

            return boolRetVal;
        }
    }
}
