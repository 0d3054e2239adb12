/*
 * Gives cell graphics handlers one public entry point per lifecycle step. Load, PositionContent,
 * Unload, Enable and Disable each pass the cell unchanged to a protected virtual hook. The hooks
 * here are empty, so a subclass overrides only the steps it needs. The base adds no checks and
 * enforces no call order; the callers decide in what order the steps run.
 */
using UnityEngine;

namespace FTerrain
{
    [System.Serializable]
    public class CellGraphicsHandlerBase
    {
        // Base handler functions are used to centralise function caller.
        public CellGraphicsHandlerBase()
        { }
        
        public void Load(Cell _cell)
        {
            OnLoad(_cell);
        }
        public void PositionContent(Cell _cell)
        {
            OnPositionContent(_cell);
        }
        protected virtual void OnPositionContent(Cell _cell)
        {}
        public void Unload( Cell _cell)
        {
           
            OnUnload(_cell);
        }
        public void Enable(Cell _cell)
        {
            OnEnable(_cell);
        }
        public void Disable(Cell _cell)
        {
            OnDisable(_cell);
        }

        // Functions for overriding
        protected virtual void OnLoad(Cell _cell)
        {}
        protected virtual void OnUnload(Cell _cell)
        {}
        protected virtual void OnEnable(Cell _cell)
        {}
        protected virtual void OnDisable(Cell _cell)
        {}

    }
}
