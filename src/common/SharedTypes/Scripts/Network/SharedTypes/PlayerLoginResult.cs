using Network.Core.BinSaver;

namespace SharedTypes
{
    public class PlayerLoginResult : IDataStruct 
    {
        /// <summary>
        /// Паспорт зарегистрированного игрока подтвержден.
        /// </summary>
        public bool            status;

        /// <summary>
        /// Наличие модуля бана:
        /// если объект есть, значит игрок полностью(не мутится) заблокирован или частично мутится, в противном случае player_blocked_info отсутствует. 
        /// </summary>
        public Restrict restrict;

        /// <summary>
        /// restrict stays null unless the player is blocked or muted, so readers must check it for
        /// null.
        /// </summary>
        public PlayerLoginResult() {
            this.restrict = null;
            this.status = false;
        }

        public void serialize(ISaver saver) {
            saver.Add(ref status);
            saver.Add(ref restrict);
        }
    }
}
