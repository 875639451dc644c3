/*
 * Routes each server Response to listeners through EventManager. It logs the payload first. For a
 * successful response it compares ActionType with each handled type in turn, converts Data into
 * that type's model, fires an event keyed by the same ActionType, and returns after the first
 * match. Types with no branch fire nothing, and failed responses fire nothing either, except that
 * a failed Buy fires 0.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using Object = System.Object;

public static class MessageParser
{
    public static void Parse(Response response)
    {
        ActionTypes type = response.ActionType;

        // Serializes Data on every call, errors included. The color tags are Unity console rich
        // text.
        Debug.Log("<color=green>RESPONSE : </color><color=#0dd63c>" + JsonConvert.SerializeObject(response.Data) + "</color>");
        
        if (!response.HasError)
        {
            // Each branch pairs one ActionType with one model type. A reply type without a branch
            // here is logged and then dropped.
            if (type == ActionTypes.Login)
            {
                LoginResponse loginResponse = response.Data.ToObject<LoginResponse>();
                EventManager.Fire<LoginResponse>(ActionTypes.Login, loginResponse);

                return;
            } 
            
            if (type == ActionTypes.LobbyData)
            {
                LobbyData lobbyData = response.Data.ToObject<LobbyData>();
                EventManager.Fire<LobbyData>(ActionTypes.LobbyData, lobbyData);

                return;
            } 
            
            if (type == ActionTypes.GameCreate)
            {
                CreateGameResponse createGameResponse = response.Data.ToObject<CreateGameResponse>();
                EventManager.Fire<CreateGameResponse>(ActionTypes.GameCreate, createGameResponse);

                return;
            }
            
            if (type == ActionTypes.GetGameDetails)
            {
                GameDetailsResponse detailsResponse = response.Data.ToObject<GameDetailsResponse>();
                EventManager.Fire<GameDetailsResponse>(ActionTypes.GetGameDetails, detailsResponse);

                return;
            }
            
            // Uses the same model as GetGameDetails but fires under CheckActiveGame, so the two
            // replies reach separate listeners.
            if (type == ActionTypes.CheckActiveGame)
            {
                GameDetailsResponse detailsResponse = response.Data.ToObject<GameDetailsResponse>();
                EventManager.Fire<GameDetailsResponse>(ActionTypes.CheckActiveGame, detailsResponse);

                return;
            }
            
            if (type == ActionTypes.GetDesicionGates)
            {
                List<DesicionGate> gates = response.Data.ToObject<List<DesicionGate>>();
                EventManager.Fire<List<DesicionGate>>(ActionTypes.GetDesicionGates, gates);

                return;
            }
            
            if (type == ActionTypes.Runes)
            {
                List<RuneData> data = response.Data.ToObject<List<RuneData>>();
                EventManager.Fire<List<RuneData>>(ActionTypes.Runes, data);

                return;
            }
            
            if (type == ActionTypes.GetCpuGame)
            {
                // Kept as generic dictionaries rather than a model, so listeners read the fields
                // by key.
                List<Dictionary<string, object>> data = response.Data.ToObject<List<Dictionary<string, object>>>();
                EventManager.Fire<List<Dictionary<string, object>>>(ActionTypes.GetCpuGame, data);

                return;
            }
            
            if (type == ActionTypes.GetAchievements)
            {
                AchievementData data = response.Data.ToObject<AchievementData>();
                EventManager.Fire<AchievementData>(ActionTypes.GetAchievements, data);

                return;
            }
            
            if (type == ActionTypes.LoadLanguage)
            {
                List<LocalizationRow> data = response.Data.ToObject<List<LocalizationRow>>();
                EventManager.Fire<List<LocalizationRow>>(ActionTypes.LoadLanguage, data);

                return;
            }
            
            if (type == ActionTypes.Shop)
            {
                List<ShopData> data = response.Data.ToObject<List<ShopData>>();
                EventManager.Fire<List<ShopData>>(ActionTypes.Shop, data);

                return;
            }
            
            // Data is not read. The value 1 signals success and pairs with the 0 that the error
            // branch fires for Buy.
            if (type == ActionTypes.Buy)
            {
                EventManager.Fire<int>(ActionTypes.Buy, 1);

                return;
            }
            
            if (type == ActionTypes.SteamUserInfo)
            {
                SteamUserInfo data = response.Data.ToObject<SteamUserInfo>();
                EventManager.Fire<SteamUserInfo>(ActionTypes.SteamUserInfo, data);

                return;
            }
            
            if (type == ActionTypes.CompleteOrder)
            {
                SteamOrderResult data = response.Data.ToObject<SteamOrderResult>();
                EventManager.Fire<SteamOrderResult>(ActionTypes.CompleteOrder, data);

                return;
            }
            
            if (type == ActionTypes.Products)
            {
                List<GameProduct> data = response.Data.ToObject<List<GameProduct>>();
                EventManager.Fire<List<GameProduct>>(ActionTypes.Products, data);

                return;
            }
            
            // Only the emerald total reaches listeners, as an int. Convert.ToInt32 throws if the
            // value cannot be converted.
            if (type == ActionTypes.PurchaseProduct)
            {
                PurchaseResult data = response.Data.ToObject<PurchaseResult>();
                EventManager.Fire<int>(ActionTypes.PurchaseProduct, Convert.ToInt32(data.TOTAL_EMERALD));

                return;
            }

            // Same payload type as Runes, fired under its own action type.
            if (type == ActionTypes.LoadRune)
            {
                List<RuneData> data = response.Data.ToObject<List<RuneData>>();
                EventManager.Fire<List<RuneData>>(ActionTypes.LoadRune, data);

                return;
            }
            
            // Fires 0 without reading Data.
            if (type == ActionTypes.CheckDemo)
            {
                EventManager.Fire<int>(ActionTypes.CheckDemo, 0);

                return;
            }
        }
        else
        {
            // Buy is the only action with a failure event, so Buy listeners can tell failure (0)
            // from success (1).
            if (type == ActionTypes.Buy)
            {
                EventManager.Fire<int>(ActionTypes.Buy, 0);
            }
            
            return;
        }
    }
}
