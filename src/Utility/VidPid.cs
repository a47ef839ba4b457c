/*
 * Holds two strings and compares instances by value: == is true when both strings match, != and
 * Equals reuse ==, and every instance hashes to 0, so equal pairs always share a hash.
 */
namespace DordaTia.Utility
{
    public class VidPid
    {
        public string strVID { get; set; }
        public string strPID { get; set; }

        public VidPid(string vid, string pid)
        {
            strVID = vid;
            strPID = pid;
        }

        /// <summary>
        /// The ?. operators make a null pair read as two null strings, so null == null is true, and
        /// null == new VidPid(null, null) is also true.
        /// </summary>
        public static bool operator ==(VidPid vidPid1, VidPid vidPid2)
        {
            if (vidPid1?.strVID == vidPid2?.strVID && vidPid1?.strPID == vidPid2?.strPID)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static bool operator !=(VidPid vidPid1, VidPid vidPid2)
        {
            return !(vidPid1 == vidPid2);
        }

        public override bool Equals(object obj)
        {
            return obj != null && obj is VidPid && this == (VidPid)obj;
        }

        public override int GetHashCode()
        {
            return 0;
        }
    }
}
