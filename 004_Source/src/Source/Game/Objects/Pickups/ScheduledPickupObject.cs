/*
 * A pooled, ticked preview of a scheduled pickup whose wipe shader value shrinks with network
 * time; at the scheduled end it releases itself. Initialize prepares a property block for the
 * preview renderer and subscribes to the spawn-cancel signal, which also releases the object;
 * Dispose unsubscribes. SetScheduledDespawn must run before ticking so that the start time and
 * duration are set.
 */
using Source.Core.ArmajetClientService;
using Source.Core.NeonService;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using SYBEVAN.DependencyInjection.Factories;
using SYBEVAN.Tickers;
using UnityEngine;

namespace Source.Game.Objects.Pickups
{
    public class ScheduledPickupObject : SYBEVANBehaviour, IInitialize, IPoolable, ITickable
    {
        [InjectAttribute]
        public INeonService                 NeonService { set => _neonService = value; }
        [InjectAttribute]
        public PickupSpawnsCancelledSignal  PickupSpawnsCancelledSignal { set => _pickupSpawnsCancelledSignal = value; }
        
        public bool Active => _active;
    
        [SerializeField]
        private Renderer                    _previewRenderer;
        
        private INeonService                _neonService;
        private PickupSpawnsCancelledSignal _pickupSpawnsCancelledSignal;
        
        private double                      _scheduledStartTime;
        private double                      _scheduledEndTime;
        private double                      _duration;
        
        private bool                        _active = true;
        private MaterialPropertyBlock _propBlock;

        /// <summary>
        /// Looked up once for the type, so Tick can set the value without resolving the name each
        /// frame.
        /// </summary>
        private static int _wipeProperty = Shader.PropertyToID("_Wipe");
        
        public void Initialize()
        { 
            _propBlock = new MaterialPropertyBlock();
            
            _previewRenderer.GetPropertyBlock(_propBlock);
            
            if (_pickupSpawnsCancelledSignal != null)
            {
                _pickupSpawnsCancelledSignal.Event += OnPickupSpawnsCancelled;
            }
        }
    
        public void Dispose()
        {
            if (_pickupSpawnsCancelledSignal != null)
            {
                _pickupSpawnsCancelledSignal.Event -= OnPickupSpawnsCancelled;
            }
        }
        
        /// <summary>
        /// Pool hooks: Create activates the object and Release deactivates it, and Active mirrors
        /// that state.
        /// </summary>
        public void Create()
        {
            _active = true;
            gameObject.SetActive(true);
        }
    
        public void Release()
        {
            _active = false;
            gameObject.SetActive(false);
        } 
        
        /// <summary>
        /// Duration is end minus start. Equal times give zero, so the division in Tick yields
        /// infinity or NaN instead of throwing, and the first tick at or after the end releases the
        /// object.
        /// </summary>
        public void SetScheduledDespawn(double startTime, double scheduledDespawnTime)
        {
            _scheduledStartTime = startTime;
            _scheduledEndTime = scheduledDespawnTime;
            _duration = _scheduledEndTime - _scheduledStartTime;
        }
        
        public void Tick()
        {
            double timePassed = _neonService.NetworkTime - _scheduledStartTime;
            // Elapsed fraction offset by 0.1: with start 100, end 110 and network time 105, this
            // gives 0.5 - 0.1 = 0.4 and a wipe of 0.6. The wipe runs from 1.1 at the start to 0.1
            // at the end.
            double decay = (timePassed / _duration);
                
            decay -= 0.1;

            // Reads the current block first, so the renderer's other properties are kept when only
            // _Wipe changes.
            _previewRenderer.GetPropertyBlock(_propBlock);
            _propBlock.SetFloat(_wipeProperty, (float)(1.0f - decay));
            _previewRenderer.SetPropertyBlock(_propBlock);
                
            if (_neonService.NetworkTime >= _scheduledEndTime)
            {
                Release();
            }
        }

        private void OnPickupSpawnsCancelled()
        {
            Release();
        }
    }
}
