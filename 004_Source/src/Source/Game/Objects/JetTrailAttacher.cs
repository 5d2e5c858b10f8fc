/*
 * Puts copies of a loaded jet trail object on a list of node transforms. AttachJetTrail releases
 * the previous trail data, then asks the visual data service to load the new one and receives the
 * object through OnJetTrailCreated, which replaces the current trails. Initialize must run before
 * any load completes, because it creates the list the callback fills; Dispose releases the data
 * and destroys the trails.
 */
using System;
using System.Collections.Generic;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using Source.Game.Data;
using UnityEngine;


namespace Source.Game.Objects
{
    public sealed class JetTrailAttacher : SYBEVANBehaviour, IInitialize, IDisposable
    {
        private List<GameObject> _trails;
        
        [Inject] private IVisualDataService VisualDataService { get; set; }

        [SerializeField] private List<Transform> _nodes;

        private JetTrailVisualData _jetTrailVisualData;

        public void Initialize()
        {
            _trails = new List<GameObject>();
        }

        public void Dispose()
        {
            if(_nodes != null && _nodes.Count > 0)
            {
                _nodes.Clear();
            }
            
            if(_jetTrailVisualData != null)
            {
                VisualDataService.ReleaseAvatarJetTrailMenu(_jetTrailVisualData);
            }
            
            ClearTrails();
            _nodes = null;
            VisualDataService = null;
            _trails = null;
        }

        public void AttachJetTrail(int jetTrailID)
        {
            var jetTrailData = VisualDataService.GetJetTrail(jetTrailID);
            AttachJetTrail(jetTrailData);
        }

        public void AttachJetTrail(JetTrailVisualData jetTrailData)
        {
            if (_jetTrailVisualData != null)
            {
                VisualDataService.ReleaseAvatarJetTrailMenu(_jetTrailVisualData);
            }

            _jetTrailVisualData = jetTrailData;

            VisualDataService.LoadAvatarJetTrailMenu(_jetTrailVisualData, OnJetTrailCreated);
        }

        private void ClearTrails()
        {
            if (_trails != null && _trails.Count > 0)
            {
                for (int i = 0, length = _trails.Count; i < length; i++)
                {
                    var trail = _trails[i];
                    Destroy(trail);
                }
                
                _trails.Clear();
            }
        }

        private void OnJetTrailCreated(GameObject jetTrail, bool finished)
        {
            // This is Unity's overloaded null check: if this component was destroyed before
            // loading finished, the delivered object is destroyed instead of attached.
            if (this == null)
            {
                if (jetTrail != null)
                {
                    Destroy(jetTrail);
                }
                return;
            }
            
            var nodeCount = _nodes.Count;
            if (nodeCount > 0)
            {
                ClearTrails();
                
                // Every node but the last gets a clone, and the last node takes the delivered
                // object itself: with 3 nodes, nodes 0 and 1 get clones and node 2 the original,
                // giving 3 trails. With no nodes, nothing changes.
                for (var i = 0; i < nodeCount - 1; i++)
                {
                    var node = _nodes[i];
                    var trail = Instantiate(jetTrail, node);
                    _trails.Add(trail);
                }
                
                jetTrail.transform.Parent(_nodes[nodeCount - 1]);
                _trails.Add(jetTrail);
            }
        }
    }
}
