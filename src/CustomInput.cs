/*
 * Holds the settings for one input binding: main, release, cancel and timed second actions, plus
 * toggle items. It has no behaviour of its own.
 */
using System;
using System.Collections.Generic;

public class CustomInput
{
    public string ActionName;
    public bool CallDirect;
    public Action MainAction;
    public bool HasRelase;
    public Action RelaseAction;
    public bool ObjectRequired;
    public Action SecondActionOnStart;
    public float SecondActionStartTime;
    public float SecondActionEndTime;
    public Action CancelAction;
    public List<XItemTypes> ToggleItems;
    public bool Toggle;
}
