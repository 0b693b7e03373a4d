using System;
using System.Collections.Generic;

using UnityEngine;

public class ForwardMoveDataHolder
{
	private Dictionary<MoveInfo, ForwardDataComposite> _forwardedData;

	public ForwardMoveDataHolder ()
	{
		_forwardedData = new Dictionary<MoveInfo, ForwardDataComposite>(3);
	}
	
	~ForwardMoveDataHolder() {
		CleanUp ();
	}

	public void CleanUp() {
		if (_forwardedData != null) {
			foreach (KeyValuePair<MoveInfo, ForwardDataComposite> kvpForwardData in _forwardedData) {
				if (kvpForwardData.Value != null)
					kvpForwardData.Value.CleanUp ();
			}
		}
		_forwardedData.Clear ();
	}

	public void AddForwardMoveData(CurrentMoveInfo sender, IEnumerable<MoveInfo> recipientMoveInfos, ForwardDataMode mode, object data = null) {
		AddInternal (sender, recipientMoveInfos, mode, data);
	}

	public void AddForwardChargeMoveData(CurrentMoveInfo sender, IEnumerable<MoveInfo> recipientMoveInfos, object data =  null) {
		AddInternal (sender, recipientMoveInfos, ForwardDataMode.ChargeMoveData, data);
	}

	public void AddForwardCurrentFrameChargeMoveData(CurrentMoveInfo sender, IEnumerable<MoveInfo> recipientMoveInfos, object data = null) {
		AddInternal (sender, recipientMoveInfos, ForwardDataMode.ContinueWithCurrentFrameAndCharge, data);
	}

	private void AddInternal(CurrentMoveInfo sender, IEnumerable<MoveInfo> recipientMoveInfos, ForwardDataMode mode, object data) {
		ForwarddedDataComponent fwComp = null;
		switch (mode) {
			case ForwardDataMode.ChargeMoveData:
			ChargeFrameInfo chrgData = new ChargeFrameInfo();
			chrgData.totalFrames = sender.Move.endChargeFrame;
			chrgData.endedFrame = sender.currentFrame;

			if (chrgData.totalFrames < chrgData.endedFrame)
				chrgData.endedFrame = chrgData.totalFrames;
			
			fwComp = chrgData;
			break;

			case ForwardDataMode.ContinueWithCurrentFrameAndCharge:
			CurrentFrameChargeFrameInfo currentFrameData = new CurrentFrameChargeFrameInfo();
			currentFrameData.endedFrame = sender.currentFrame;
			currentFrameData.hadChargeData = sender.Move.chargeMove;
			if (currentFrameData.hadChargeData)
				currentFrameData.totalFrames = sender.Move.endChargeFrame;
			else
				currentFrameData.totalFrames = sender.Move.totalFrames;

			if (currentFrameData.totalFrames < currentFrameData.endedFrame)
				currentFrameData.endedFrame = currentFrameData.totalFrames; 
			
			fwComp = currentFrameData;

			break;

			case ForwardDataMode.ParticleData:
			PartcileSystemFrameInfo pData = new PartcileSystemFrameInfo();
			fwComp = pData;
			break;

			case ForwardDataMode.GrabData:
			GrabFrameInfo grabData = new GrabFrameInfo((bool)data);
			fwComp = grabData;
			break;

			case ForwardDataMode.None:
			return;
		}

		if (fwComp != null) {
			foreach (MoveInfo recipientMove in recipientMoveInfos) {
				if (recipientMove != null) {
					if (_forwardedData.ContainsKey(recipientMove)) {
						_forwardedData [recipientMove].Add (fwComp);
					} else {
						ForwardDataComposite fwdDataComp = new ForwardDataComposite ();
						fwdDataComp.Add (fwComp);
						_forwardedData.Add (recipientMove, fwdDataComp);
					}
				}
			}
		} else {
			#if UNITY_EDITOR
			Debug.LogWarning("I should have stored fwdData, but could not");
			#endif
		}
	}

	public bool HasForwardedDataFor(MoveInfo move) {
		foreach (MoveInfo fwdMove in _forwardedData.Keys) {
			if (fwdMove.moveName == move.moveName)
				return true;
		}
		return false;
	}

	public ForwardDataComposite GetForwardedDataFor(MoveInfo move) {
		if (_forwardedData != null) {
			foreach (KeyValuePair<MoveInfo, ForwardDataComposite> kvpForwardData in _forwardedData) {
				if (kvpForwardData.Key != null && kvpForwardData.Key.moveName == move.moveName) {
					ForwardDataComposite data = kvpForwardData.Value;
					_forwardedData.Remove(kvpForwardData.Key);
					return data;
				}
			}
		}

		return null;
	}
}

public class ForwarddedDataComponent {
	
	protected ForwardDataMode _forwardDataType;
	
	public ForwardDataMode GetForwardMode {
		get{
			return _forwardDataType;
		}
	}

	public ForwarddedDataComponent () {

	}

	protected void SetForwardDataMode(ForwardDataMode type) {
		_forwardDataType = type;
	}

	public virtual void CleanUp(){
		
	}
}

public class ForwardDataComposite : ForwarddedDataComponent {
	public List<ForwarddedDataComponent> _forwardedData;

	public ForwardDataComposite() {
		_forwardedData = new List<ForwarddedDataComponent>(3);
	}

	public ForwarddedDataComponent GetAndRemove(ForwardDataMode forwardMode) {
		ForwarddedDataComponent result = null;
		foreach (ForwarddedDataComponent comp in _forwardedData) {
			if (forwardMode == comp.GetForwardMode) {
				result = comp;
			}
		}

		Remove (result);
		return result;
	}

	public void Add(ForwarddedDataComponent fdComp) {
		_forwardedData.Add (fdComp);
	}

	public void Remove(ForwarddedDataComponent fdComp) {
		if (_forwardedData.Contains (fdComp)) {
			_forwardedData.Remove (fdComp);
		}
	}

	public override void CleanUp () {
		foreach (ForwarddedDataComponent fwDataComp in _forwardedData) {
			fwDataComp.CleanUp ();
		}

		_forwardedData.Clear ();
	}
}

public class ChargeFrameInfo : ForwarddedDataComponent {

	public int totalFrames;
	public int endedFrame;

	public ChargeFrameInfo() {
		SetForwardDataMode(ForwardDataMode.ChargeMoveData);
	}

	public override void CleanUp () {
	}
}

public class CurrentFrameChargeFrameInfo : ChargeFrameInfo {
	public bool hadChargeData;

	public CurrentFrameChargeFrameInfo() {
		SetForwardDataMode (ForwardDataMode.ContinueWithCurrentFrameAndCharge);
	}
}

public class GrabFrameInfo : ForwarddedDataComponent {
	public bool grabSuccessfull;

	public GrabFrameInfo(bool grabSuccess) {
		grabSuccessfull = grabSuccess;
		SetForwardDataMode (ForwardDataMode.GrabData);
	}
}

public class PartcileSystemFrameInfo : ForwarddedDataComponent {
	public int particleRef;

	public PartcileSystemFrameInfo() {
		SetForwardDataMode(ForwardDataMode.ParticleData);
	}

	public override void CleanUp () {

	}
}
