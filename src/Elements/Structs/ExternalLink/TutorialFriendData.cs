/*
 * Holds a friend's display profile together with a state that setData either fills in or aborts.
 * isNeedInit is true only while the profile has been neither filled in nor aborted.
 */
using Network.Core.BinSaver;

namespace SharedTypes
{
    public class TutorialFriendData : IDataStruct
    {
        public bool isInit;
        public bool isAbort;
        public string firstName = string.Empty;
        public string lastName = string.Empty;
        public string avatarUrl = string.Empty;

        /// <summary>
        /// -1 - не установленно значение
        /// </summary>
        public int sex = -1;
        
        /// <summary>
        /// The three strings and sex are written first and the two state flags last; readers must
        /// use the same order.
        /// </summary>
        public void serialize(ISaver saver)
        {
            saver.Add(ref firstName);
            saver.Add(ref lastName);
            saver.Add(ref avatarUrl);
            saver.Add(ref sex);
            saver.Add(ref isInit);
            saver.Add(ref isAbort);
        }


        public bool isNeedInit()
        {
            return (!isInit && !isAbort);
        }
        
        public void setData(string name1st, string name2st, string avatarUrl, int sex)
        {
            if (string.IsNullOrEmpty(name1st) || string.IsNullOrEmpty(name2st) || string.IsNullOrEmpty(avatarUrl)
                || (!avatarUrl.StartsWith("http://") && !avatarUrl.StartsWith("https://"))
                || name1st.Trim() == string.Empty || name2st.Trim() == string.Empty)
            {
                this.isAbort = true;
                this.isInit = false;
                this.firstName = string.Empty;
                this.lastName = string.Empty;
                this.avatarUrl = string.Empty;
                this.sex = -1;
                return;
            }

            this.isAbort = false;
            this.isInit = true;
            this.firstName = name1st;
            this.lastName = name2st;
            this.avatarUrl = avatarUrl;
            this.sex = sex;
            return;
        }
    }




}
