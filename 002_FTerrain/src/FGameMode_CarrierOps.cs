/*
 * Uses FGameMode_rcp behaviour unchanged and adds no members.
 */
using UnityEngine;

public class FGameMode_CarrierOps : FGameMode_rcp {}
