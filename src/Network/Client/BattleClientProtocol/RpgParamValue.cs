/*
 * Pairs an RpgParams parameter with an int value. The parameter is stored as an int for the saver
 * and exposed through the casting property param.
 */
using Network.Core.BinSaver;
using RPG;

namespace BattleClientProtocol
{
    public class RpgParamValue : IDataStruct
    {
        /// <summary>
        /// Starts at 0, so a default instance reads back as (RpgParams)0.
        /// </summary>
        private int     _param  = 0;
        public int      value   = 0;

        public RpgParams param
        {
            get { return (RpgParams)_param; }
            set { _param = (int)value; }
        }

        public RpgParamValue()
        {
        }

        public RpgParamValue(RpgParams param, int value)
        {
            this.param = param;
            this.value = value;
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref _param);
            saver.Add(ref value);
        }
    }
}
