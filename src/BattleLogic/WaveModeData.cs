/*
 * Tracks which wave of a list is current: a null info or wave list gives no waves, nextWave moves
 * forward only while a later wave exists, getWave returns null for a number out of range, and
 * synchro sets the index as given.
 */
using System.Collections.Generic;
using BattleClientProtocol;

namespace BattleLogic1
{
    // Waves of the mob in a pve challenge: the next wave enters when the stacks of the current one are dead.
    public class WaveModeData
    {
        private readonly List<WaveModeInfo.Wave> _waves;

        public int currentWaveNum { get; private set; }

        public WaveModeData(WaveModeInfo info)
        {
            _waves = (info == null || info.waves == null) ? new List<WaveModeInfo.Wave>() : info.waves;
            currentWaveNum = (info == null) ? 0 : info.currentWaveNum;
        }

        public int wavesCount
        {
            get { return _waves.Count; }
        }

        public bool hasNextWave
        {
            // With 3 waves and currentWaveNum 1, 1 + 1 < 3 holds and wave 2 comes next; at 2 it is
            // false.
            get { return currentWaveNum + 1 < _waves.Count; }
        }

        public WaveModeInfo.Wave getWave(int num)
        {
            return (num >= 0 && num < _waves.Count) ? _waves[num] : null;
        }

        public WaveModeInfo.Wave nextWave()
        {
            if (!hasNextWave)
            {
                return null;
            }
            ++currentWaveNum;
            return _waves[currentWaveNum];
        }

        public void synchro(int waveNum)
        {
            currentWaveNum = waveNum;
        }
    }
}
