namespace Protocol
{
    public enum GiftOperationError
    {
			/// <summary>
			/// AllOk is 0, so a default-initialised result reads as success; append new errors
			/// last.
			/// </summary>
			AllOk,//Разсылка подарка прошла успешно
			UpdatePlayersGiftState,//невозможно обновить статус игрока (он забанен)    
			MaxGiftsPerDayExceeded,//в этот день уже послано максимальное количество подарков
        	GiftToPlayerAlreadySended,//В этот день данному пользователю уже был послан этот подарок
			GiftNotFoundForPlayerLevel,//невозможно найти подарок для этого пользователя по его уровню
			CannotSendToHimself,//Нельзя отправлять подарок самому себе
			GiftInternalServerError,
    }
}
