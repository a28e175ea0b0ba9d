using UnityEngine;
using System.Collections.Generic;
using System;
using Common;

namespace Gui
{  
	//--------------------------------------------------------------------
	// класс ParticleEmitterWidget отображает указанный PrefabName
	// OnUpdate ищет вложенные emmiter остановившихся эмиттеров и завершает ParticleEmitterWidget.
	//--------------------------------------------------------------------
	public class ParticleEmitterWidget : ImageWidget
	{
		public new const string TypeName = "particle_emmiter";
				
		[BindAttribute("prefab")	]		protected 		string					mPrefabName = string.Empty;
		[BindAttribute("auto_start")]		protected 		bool					mAutoStart;
		[BindAttribute("life_time")	]		protected 		float					mLifeTime = 1.0f;
		[BindAttribute("loop")		]		protected 		bool					mLoop;

		protected 		ParticleEmitter[]		mEmitters;
		protected 		GameObject				mCameraObject;
		protected 		RenderTexture			mTexture;
		protected 		bool					mEffectRun;
		protected LinkedListNode<Command> mCommandNode;
		protected ParticleEmitterListener		mListener;

		/////////////////////////////////////////////////////
		//
		// public members
		//
		
		public 				bool				isActive 		{ get { return mEffectRun; } }
		/// <summary>
		/// Changing the prefab tears down the running instance, so the effect never keeps showing
		/// the old prefab.
		/// </summary>
		public		 		string				PrefabName		{ get { return mPrefabName; } set { mPrefabName = value; ReleaseEffect(); } }
		public 				bool				IsValidEmitters	{ get { return mEmitters != null; } }
	    public 				int					ParticleCount
		{
			get 
			{
				// Zero before the first start and after release, when the emitter array is null.
				if (!this.IsValidEmitters)
				{
					return 0;
				}
				
				int particleCount = 0;
				
				int count = mEmitters.Length;
				for (int i = 0; i < count; ++i)
				{
					particleCount += mEmitters[i].particleCount;
				}
				
				return particleCount;
			}
		}
		public 				bool				AutoStart		
		{
			get { return mAutoStart;	} 
			set { mAutoStart = value;	}
		}
		public 				bool				Loop
		{
			get 
			{
				return mLoop;
			}
			set
			{
				mLoop = value;
			}
		}
		public 				float				LifeTime
		{
			get 
			{
				return mLifeTime;
			}
			set
			{
				mLifeTime = value;
			}
		}
		public 				ParticleEmitterListener	Listener
		{
			get 
			{
				return mListener;
			}
			set
			{
				mListener = value;
			}
		}

		///////////////////////////////////////
		//
		// Widget interface 
		//

		public ParticleEmitterWidget()
		{
			// Если мы создаем класс ParticleEmitterWidget, то сбрасываем значения, чтобы не наследовать их от предков
			if (this.GetType() == typeof(ParticleEmitterWidget))
			{
				Reset();
			}
		}
		
		public override string	GetTypeName() { return TypeName; }
	
		public override Widget	Copy(Widget theWidget)
		{
			base.Copy(theWidget);

			ParticleEmitterWidget particleEmmitterWidget = theWidget as ParticleEmitterWidget;
			
			// Of this class's own fields only the prefab name is copied.
			if (particleEmmitterWidget != null)
			{
				mPrefabName = particleEmmitterWidget.PrefabName;
			}
			return this;
		}
		
		public override void	Reset()
		{
			mPrefabName = string.Empty;
			mListener = null;
			
			base.Reset();				
		}

		public override Widget Clone()
		{ 
			return new ParticleEmitterWidget().Copy(this);
		}

		/**
		 * @brief Если включен AutoStart, то вызывает StartEffectEx()
		*/
		
		public override void OnAddedToParent()
		{
			base.OnAddedToParent();
		
			// Стартуем автоматически
			if (mAutoStart)
			{
				StartEffectEx();
			}
		}

		
		/**
		 * @brief Отвечает за детектирование остановки всех эмитов и вызов ReleaseEffect, которы такдже вызывает
		 *	главный функтор listener-а.
		*/
		public override	void	OnUpdate(float theDelta)
		{ 

			base.OnUpdate(theDelta);
			
			// Если не запушен и количество частиц/префаб указаны 0, то заверщаем прогрывание.
			if (!mEffectRun && this.IsValidEmitters && this.ParticleCount == 0)
			{
				ReleaseEffect();
			}
		}

		public override void	OnRelease()
		{
			base.OnRelease();
			
			ReleaseEffect();
		}

		/**@brief StartEffect создает указанный префаб, на его основе указанный параметр mRenderTexture и его запускает.
		*/
		
		public bool	StartEffect()
		{
			// On these chips the effect never starts and callers get false.
			if (VideoChip.isAdreno || VideoChip.isMali) {
				return false;
			}

			GameObject prefab = ResourcesEx.LoadResources<GameObject>(mPrefabName);
			if (prefab == null)
			{
				return false;
			}
			
			GameObject prefabInstance = UnityEngine.Object.Instantiate(prefab, Vector3.forward, Quaternion.identity) as GameObject;
			if (prefabInstance == null)
			{
				return false;
			}

		    // Пересоздаем текстуру
			if (IsValidEmitters)
			{
				ReleaseEffect();
			}
		
			prefabInstance.name = "Particle Emitter";
		
			// Create texture
			UpdateTexture();
		
		
			// Create camera
			mCameraObject = new GameObject("Particle Camera");
			mCameraObject.AddComponent<Camera>();
			mCameraObject.camera.clearFlags					= CameraClearFlags.Color;
			mCameraObject.camera.backgroundColor			= new Color(0, 0, 0, 0);
			mCameraObject.camera.depthTextureMode			= DepthTextureMode.None;
			mCameraObject.camera.orthographic				= true;
			mCameraObject.camera.orthographicSize			= 1;
			mCameraObject.camera.cullingMask				= 1<<8;
			// Matches the widget's proportions so the orthographic view is not stretched in the
			// texture.
			mCameraObject.camera.aspect						= (float)Width / (float)Height;
			// The camera sees from 0 to 10 units ahead; the prefab is created at Vector3.forward,
			// one unit in, so it falls inside.
			mCameraObject.camera.nearClipPlane				= 0;
			mCameraObject.camera.farClipPlane				= 10;
			mCameraObject.camera.targetTexture				= mTexture;
		
			// Parenting under the camera means destroying the camera in ReleaseEffect also
			// destroys the prefab instance.
			prefabInstance.transform			.parent			= mCameraObject.transform;
			mCameraObject						.transform.position = (Vector2)this.WorldRect.Center;
		
			// Запускаем
			mEmitters = mCameraObject.GetComponentsInChildren<ParticleEmitter>();	
		
		    int count = mEmitters.Length;
		    for (int index = 0; index < count; ++index)
		    {
				mEmitters[index].emit = true;
			}
			
			
			mEffectRun = true;
			
			// Делегат
			if (mListener != null)
			{
				mListener(this, ParticleEmitterEvent.Start);
			}
			
			return true;
		}
		
		/**@brief StartEffect создает указанный префаб, на его основе указанный параметр mRenderTexture и его запускает.
		 * после срабатывания таймера вызывается StopEffect.
		*/
		
		public bool	StartEffect(float theTimeLength)
		{
			if (!StartEffect()) { return false; }
			
			if (mCommandNode != null)
			{
				CommandManager.Singleton.RemoveCommand(mCommandNode);
				mCommandNode = null;
			}
			
			mCommandNode = CommandManager.Singleton.Post(this.OnCommandEvent, this, new Action(StopEffect), theTimeLength);
			
			return true;
		}
		
		/// <summary>
		/// Looping effects run until stopped explicitly; others stop after LifeTime, 1 second by
		/// default.
		/// </summary>
		public bool	StartEffectEx()
		{
			if (mLoop)
			{
				return StartEffect();
			}
			else
			{
				return StartEffect(mLifeTime);
			}
		}
		
		public void	OnCommandEvent(object theSender, object theData)
		{
			if (theSender == this)
			{
				// The command has already fired, so the node is cleared before StopEffect to keep
				// it from removing it again.
				mCommandNode = null;
				
				Action f = theData as Action;
				if (f != null)
				{
					f();
				}
			}
		}
		
		
		/**@brief Активирует детектирование дочерних эмиттеров и вызывает функторы mListener при срабатывании
		 *	запуска анимации, ее завершения и удаления префаба приналичии прочих условий.
		*/
		public void	StopEffect()
		{
			// Emitters that were destroyed are skipped by the Unity object truth test.
			if (!mEffectRun) { return; } // уже остановлен
			
			int count = mEmitters.Length;
			for (int index = 0; index < count; ++index)
			{
				if (mEmitters[index])
				{
					mEmitters[index].emit = false;
				}
			}

			mEffectRun = false;
			
			if (mCommandNode != null)
			{
				CommandManager.Singleton.RemoveCommand(mCommandNode);
				mCommandNode = null;
			}

			if (mListener != null)
			{
				mListener(this, ParticleEmitterEvent.Stop);
			}
		}
		
		/**@brief Деактивирует созданный в StartEffect префаб
		*/
		public void ReleaseEffect()
		{
			// Nothing to release unless StartEffect built a camera, so repeated calls are harmless
			// and fire no extra Release events.
			if (mCameraObject == null) { return; }
			
			UnityEngine.Object.Destroy(mCameraObject);
			mCameraObject = null;
			mEmitters = null;
			mEffectRun = false;
			
			// The texture and Image are dropped only if the texture was actually created on the
			// GPU.
			if (mTexture != null && mTexture.IsCreated())
			{
				mTexture.Release();
				mTexture = null;
				
				Image = null;
			}
			
			if (mCommandNode != null)
			{
				CommandManager.Singleton.RemoveCommand(mCommandNode);
				mCommandNode = null;
			}
			
			
			if (mListener != null)
			{
				mListener(this, ParticleEmitterEvent.Release);
			}
		}

		/**@brief МетодUpdateTexture() вызывает пересоздание текстуры. Для обычно создания ParticleEmitterWidget нет
		 * необходимости создавать текстуру вручную. Текстура создается атоматически при запуске эффекта.
		 * 
		 * Этот метод можно спользовать если нужно на базе ParticleEmitterWidget сделать какой-либо другой компонент
		 * в r_wnd_xml_templates_anim_particle_emmiter.xml и нужно с помошью исршего класса управлять библиотекой спецэффетов
		*/
		public bool UpdateTexture()
		{
			// Рвем старую
			if (mTexture != null && mTexture.IsCreated())
			{
				mTexture.Release();
			}
			
			// Создаем новую
			mTexture 		= new RenderTexture(mRect.Width, mRect.Height, 24);
			mTexture.format	= RenderTextureFormat.ARGB32;
			mTexture.isPowerOfTwo = false;
			
			Image			= new Graphics.Image(mTexture);
			
			
			return true;
		}
	}
}
