/*
 * Component storing a CRune and an Index as public fields, set in the inspector or by other
 * scripts.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class CharacterRuneContainer : MonoBehaviour
{
  
    public CRune Rune;
    public int Index;

    private void Start() 
    {   
        
    }
    
    private void Update()
    {
        
    }


    public void ReplaceRune(CRune rune)
    {
       
       
    }

    public void AwaitInput()
    {
    }
}
