using UnityEngine;
using Common;
using Graphics;
using Logic;

namespace Gui
{
	/// <summary>
	/// Shows the current player's avatar. Loading is shared by all instances through static state:
	/// one request at a time, and every waiting callback is notified when it finishes.
	/// </summary>
	public class PlayerPawnWidget : CustomWidget
	{
		public new const string TypeName = "PlayerPawnWidget";
		[BindWidget("player_avatar")] private ImageWidget _player_avatar;
		
		private Image _playerAvatarTexture;
		private int _playerClientId = 0;
		
		private static bool _loading = false;
		public static Image _avatar_texture = null;
		
		private LogicSession _session = GameCore.getSession();
		
		public PlayerPawnWidget()
		{
			// Если мы создаем класс, то сбрасываем значения, чтобы не наследовать их от предков
			if(this.GetType() == typeof(PlayerPawnWidget))
			{
				Reset();
			}
		}
		
		public override string GetTypeName() {return TypeName;}
		
		public delegate void updateTextureDelegate(Image texture);
		private static updateTextureDelegate _updateTexturefunc = null;
		
		//Вызывается по окончании загрузки текстур
		private static void _updateTextureCallback(object param, Image texture)
		{
			_loading = false;
			_avatar_texture = texture;
			
			if(_updateTexturefunc != null)
			{
				_updateTexturefunc(texture);
				// Callbacks fire once; later loads need to register again.
				_updateTexturefunc = null;
			}
		}
		
		// добавляем callback обновления
		private static void _addUpdateTextureCallback(updateTextureDelegate callback)
		{
			// Removing before adding keeps the same callback from being registered twice.
			_updateTexturefunc -= callback;
			_updateTexturefunc += callback;
		}
		
		//Обновляет аватар
		//avatar - строка для загрузки текущего аватара иначе null
		//sex - пол 
		public static void updatePlayerAvatarTexture(string avatar, int sex, updateTextureDelegate callback)
		{
			// While a load is running, new callers only join the callback list and start no second
			// request.
			if(!_loading)
			{
				_loading = true;
				SocialNetworkApi snApi = GameCore.getSocialNetworkApi();
				if(snApi != null)
				{
					_addUpdateTextureCallback(callback);
					snApi.LoadAvatar(avatar, sex, _updateTextureCallback, true, null);
				}
			}
			else // текстура уже грузится, не тратим ресурсы и время и добовляем только callback
			{
				_addUpdateTextureCallback(callback);
			}
		}
		
		// Загрузка неизвестного аватара игрока
		private void _setUnknownAvatar()
		{
			// A sex value of 1 picks the female placeholder; any other value picks the male one.
			_player_avatar.ImageId = "textures/faces_avatars/face_" + (_session.playerData.description.sex == 1 ? "female" : "male");
		}
		
		private void _loadPlayerAvatar()
		{
			if(_session == null) return;
			
			// A client id of 0 means no known player, so only the placeholder is shown.
			if(_playerClientId == 0)
			{
				_setUnknownAvatar();
				return;
			}
			
			updatePlayerAvatarTexture(_session.playerData.description.avatar, _session.playerData.description.sex, _setAvatar);
			// The load is asynchronous, so the placeholder stays until _setAvatar receives the
			// texture.
			if(_playerAvatarTexture == null)
			{
				_setUnknownAvatar();
			}
		}
		
		// Установка аватара игрока
		private void _setAvatar(Image texture)
		{
			// Skips the redraw when the same texture is delivered again.
			if(_playerAvatarTexture == texture)
				return;
			
			_playerAvatarTexture = texture;
			_player_avatar.Image = _playerAvatarTexture;
			Invalidate();
			UpdateWidgetState();
		}
		
		public void init()
		{
			// Without full player data nothing is loaded and the widget keeps its current image.
			if(_session == null || _session.playerData == null || _session.playerData.description == null)
				return;
			
			_playerClientId = _session.playerData.description.clientId;
			
			// Если аватарки еще не загружены, то загружаем их
			_loadPlayerAvatar();
		}
		
		// Сбрасывает загруженную аватарку
		public static void ResetAvatar()
		{
			_avatar_texture = null;
		}
	}
}
