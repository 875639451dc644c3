/*
 * Runs the callback given to Set each time the named input button is pressed; a later Set replaces
 * both key and callback.
 */
using UnityEngine;
using System;

public class BenchInputHelper : Singleton<BenchInputHelper>
{
   private bool _ready;
   private string _key;
   private Action _action;

   public void Set(string key, Action action) 
   {
    _key = key;
    _action = action;
    _ready = true;
   }


   void Update() 
   {
    if(!_ready) return;

    if(Input.GetButtonDown(_key)) 
    {
        _action?.Invoke();
    }
   }
}
