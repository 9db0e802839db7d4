// Stand-in for the UbiServices SDK (sign-in, Club, profile, store, events): nothing leaves the machine; requests answer from data held in Facade's static lists.
using System;
using System.Collections.Generic;

namespace UbiServices
{
	public class String
	{
		readonly string m_Value;
		public String(string value) { m_Value = value ?? ""; }
		public string getUtf8() { return m_Value; }
		public override string ToString() { return m_Value; }
	}

#pragma warning disable CS8981 // the SDK's own lower-case name
	public static class ubiservices
	{
		public static bool Initialized { get; private set; }
		/// <summary>
		/// Initialisation only sets a flag: configureSdk ignores its config and fails only before
		/// initializeSdk, and uninitializeSdk always succeeds, never answering Locked.
		/// </summary>
		public static void initializeSdk() { Initialized = true; }
		public static ConfigureResult.Enum configureSdk(GameConfig config) { return Initialized ? ConfigureResult.Enum.Success : ConfigureResult.Enum.Failed; }
		public static UninitializeResult.Enum uninitializeSdk() { Initialized = false; return UninitializeResult.Enum.Success; }
	}

	public static class ConfigureResult { public enum Enum { Success, Failed } }
	public static class UninitializeResult { public enum Enum { Success, Locked } }
	public static class PushEventResult { public enum Enum { Success, NoSession } }
	public static class CredentialsType { public enum Enum { Uplay } }
	public static class SubtitlesActivation { public enum Enum { STATE_INACTIVE, STATE_ACTIVE } }

	public static class UnityLoggingHelper { public delegate void CallbackDelegate(string message); }

	public static class LocalizationHelper
	{
		public static string LocaleCode = "";
		public static void setLocaleCode(String code) { LocaleCode = code.getUtf8(); }
	}

	public class ApplicationId : IDisposable
	{
		public readonly string m_AppUID;
		public ApplicationId(string appUID) { m_AppUID = appUID; }
		public void Dispose() { }
	}

	public class GameConfig : IDisposable
	{
		public readonly ApplicationId m_ApplicationId;
		public readonly String m_BuildId, m_DebugConfig;
		public GameConfig(ApplicationId applicationId, String buildId, String debugConfig) { m_ApplicationId = applicationId; m_BuildId = buildId; m_DebugConfig = debugConfig; }
		public void Dispose() { }
	}

	public class PlayerCredentials : IDisposable
	{
		public readonly String m_Ticket;
		public readonly CredentialsType.Enum m_Type;
		public PlayerCredentials(String ticket, CredentialsType.Enum type) { m_Ticket = ticket; m_Type = type; }
		public void Dispose() { }
	}

	public class ErrorDetails
	{
		public int m_code;
		public String m_description = new String("");
		public string m_filename = "";
		public int m_lineNumber;
	}

	// Every request is answered at once: isProcessing() is false from the start.
	public abstract class AsyncResultBase : IDisposable
	{
		bool m_Succeeded;
		ErrorDetails m_Error = new ErrorDetails();
		/// <summary>
		/// Every failure reports code 1 with the given text and no file name or line number.
		/// </summary>
		internal void Complete(bool succeeded, string error)
		{
			m_Succeeded = succeeded;
			if (!succeeded)
				m_Error = new ErrorDetails { m_code = 1, m_description = new String(error) };
		}
		public bool isProcessing() { return false; }
		public bool hasSucceeded() { return m_Succeeded; }
		public ErrorDetails getFrameworkError() { return m_Error; }
		public void Dispose() { }
	}

	public abstract class sdk_AsyncResult<T> : AsyncResultBase where T : new()
	{
		T m_Result = new T();
		internal void SetResult(T result) { m_Result = result; }
		public T getResult() { return m_Result; }
	}

	public class sdk_AsyncResult_Empty : AsyncResultBase { }
	public class sdk_AsyncResult_Vector_ActionUnit : sdk_AsyncResult<sdk_Vector_ActionUnit> { }
	public class sdk_AsyncResult_Vector_RewardInfo : sdk_AsyncResult<sdk_Vector_RewardInfo> { }
	public class sdk_AsyncResult_Vector_BadgeInfo : sdk_AsyncResult<sdk_Vector_BadgeInfo> { }
	public class sdk_AsyncResult_Vector_PopulationInfo : sdk_AsyncResult<sdk_Vector_PopulationInfo> { }
	public class sdk_AsyncResult_Vector_String : sdk_AsyncResult<sdk_Vector_String> { }

	public class sdk_Vector<T> : List<T>
	{
		public T dataAt(uint index) { return this[(int)index]; }
	}

	public class std_vector_String : sdk_Vector<String> { }
	public class sdk_Vector_String : std_vector_String { }
	public class sdk_Vector_ActionUnit : sdk_Vector<ActionUnit> { }
	public class sdk_Vector_RewardInfo : sdk_Vector<RewardInfo> { }
	public class sdk_Vector_BadgeInfo : sdk_Vector<BadgeInfo> { }
	public class sdk_Vector_PopulationInfo : sdk_Vector<PopulationInfo> { }
	public class sdk_Vector_PrimaryStoreInventoryItem : sdk_Vector<PrimaryStoreInventoryItem> { }

	public class ActionUnit
	{
		public String m_id, m_name, m_description;
		public uint m_value, m_xp;
		public bool m_isCompleted;
	}

	public class RewardInfo
	{
		public String m_id, m_name, m_description;
		public bool m_isPurchased;
	}

	public class BadgeInfo
	{
		public String m_id, m_name, m_description;
		public bool m_isCompleted;
	}

	public class PopulationInfo
	{
		public String m_name;
	}

	public class PrimaryStoreInventoryItem
	{
		public static class InventoryItemState { public enum Enum { STATE_NOT_FOUND, STATE_OWNED } }
		public String m_id;
		public InventoryItemState.Enum m_state;
	}

	// Events: a kind and its fields, kept by EventClient.pushEvent in Facade.PushedEvents.
	public abstract class EventInfoBase
	{
		public readonly string Kind;
		public readonly string[] Fields;
		protected EventInfoBase(string kind, params String[] fields) { Kind = kind; Fields = Array.ConvertAll(fields, f => f.getUtf8()); }
	}

	public class EventInfoContextStart : EventInfoBase { public EventInfoContextStart(String type, String value) : base("ContextStart", type, value) { } }
	public class EventInfoContextStop : EventInfoBase
	{
		public EventInfoContextStop(String type, String value) : base("ContextStop", type, value) { }
		public EventInfoContextStop(String type, String value, String custom) : base("ContextStop", type, value, custom) { }
	}
	public class EventInfoGameLocalization : EventInfoBase
	{
		public readonly SubtitlesActivation.Enum Subtitles;
		public EventInfoGameLocalization(String audioLanguage, String textLanguage, SubtitlesActivation.Enum subtitles) : base("GameLocalization", audioLanguage, textLanguage) { Subtitles = subtitles; }
	}
	public class EventInfoPlayerProgression : EventInfoBase { public EventInfoPlayerProgression(String type, String value) : base("PlayerProgression", type, value) { } }
	public class EventInfoCustom : EventInfoBase { public EventInfoCustom(String name, String value) : base("Custom", name, value) { } }

	public class SessionInfo
	{
		readonly Facade m_Facade;
		internal SessionInfo(Facade facade) { m_Facade = facade; }
		public bool hasValidSession() { return m_Facade.HasSession; }
	}

	public class AuthenticationClient
	{
		readonly Facade m_Facade;
		internal AuthenticationClient(Facade facade) { m_Facade = facade; }
		public SessionInfo getSessionInfo() { return new SessionInfo(m_Facade); }
	}

	// Data requests succeed only while the facade holds a session.
	public class ClubClient
	{
		readonly Facade m_Facade;
		internal ClubClient(Facade facade) { m_Facade = facade; }

		public sdk_AsyncResult_Vector_ActionUnit requestActionsUnit()
		{
			sdk_Vector_ActionUnit list = new sdk_Vector_ActionUnit();
			list.AddRange(Facade.Actions);
			return m_Facade.Answer(new sdk_AsyncResult_Vector_ActionUnit(), list);
		}

		public sdk_AsyncResult_Vector_RewardInfo requestRewards()
		{
			sdk_Vector_RewardInfo list = new sdk_Vector_RewardInfo();
			list.AddRange(Facade.Rewards);
			return m_Facade.Answer(new sdk_AsyncResult_Vector_RewardInfo(), list);
		}

		// Marks the held actions with those ids completed; the answer lists the ids that were found.
		public sdk_AsyncResult_Vector_String completeActionsUnit(sdk_Vector_String ids)
		{
			sdk_Vector_String done = new sdk_Vector_String();
			if (m_Facade.HasSession)
			{
				foreach (String id in ids)
				{
					ActionUnit action = Facade.Actions.Find(a => a.m_id.getUtf8() == id.getUtf8());
					if (action != null)
					{
						action.m_isCompleted = true;
						done.Add(id);
					}
				}
			}
			return m_Facade.Answer(new sdk_AsyncResult_Vector_String(), done);
		}
	}

	public class ProfileClient
	{
		readonly Facade m_Facade;
		internal ProfileClient(Facade facade) { m_Facade = facade; }

		public sdk_AsyncResult_Vector_PopulationInfo requestPopulations()
		{
			sdk_Vector_PopulationInfo list = new sdk_Vector_PopulationInfo();
			list.AddRange(Facade.Populations);
			return m_Facade.Answer(new sdk_AsyncResult_Vector_PopulationInfo(), list);
		}
	}

	public class PrimaryStoreClient
	{
		readonly Facade m_Facade;
		internal PrimaryStoreClient(Facade facade) { m_Facade = facade; }

		public sdk_AsyncResult_Empty initializePrimaryStoreProducts(sdk_Vector_PrimaryStoreInventoryItem items)
		{
			if (m_Facade.HasSession)
				Facade.StoreProducts.Clear();
			return updatePrimaryStoreProducts(items);
		}

		// Products are kept by id: an update replaces the state of the ids it names.
		public sdk_AsyncResult_Empty updatePrimaryStoreProducts(sdk_Vector_PrimaryStoreInventoryItem items)
		{
			if (m_Facade.HasSession)
				foreach (PrimaryStoreInventoryItem item in items)
					Facade.StoreProducts[item.m_id.getUtf8()] = item.m_state;
			sdk_AsyncResult_Empty result = new sdk_AsyncResult_Empty();
			result.Complete(m_Facade.HasSession, "No session");
			return result;
		}
	}

	public class EventClient
	{
		readonly Facade m_Facade;
		internal EventClient(Facade facade) { m_Facade = facade; }

		public PushEventResult.Enum pushEvent(EventInfoBase info)
		{
			if (!m_Facade.HasSession)
				return PushEventResult.Enum.NoSession;
			Facade.PushedEvents.Add(info);
			return PushEventResult.Enum.Success;
		}

		public void updatePlayTimeClock(uint milliseconds) { Facade.PlayTimeClock = milliseconds; }
	}

	public class Facade
	{
		// What the service holds and what it was sent; a test fills or reads these.
		public static readonly List<ActionUnit> Actions = new List<ActionUnit>();
		public static readonly List<RewardInfo> Rewards = new List<RewardInfo>();
		public static readonly List<PopulationInfo> Populations = new List<PopulationInfo>();
		public static readonly Dictionary<string, PrimaryStoreInventoryItem.InventoryItemState.Enum> StoreProducts = new Dictionary<string, PrimaryStoreInventoryItem.InventoryItemState.Enum>();
		public static readonly List<EventInfoBase> PushedEvents = new List<EventInfoBase>();
		public static uint PlayTimeClock;
		public static int SessionsCreated;

		public bool HasSession { get; private set; }

		internal TAsync Answer<TAsync, T>(TAsync async, T result) where TAsync : sdk_AsyncResult<T> where T : new()
		{
			async.Complete(HasSession, "No session");
			if (HasSession)
				async.SetResult(result);
			return async;
		}

		public AuthenticationClient getAuthenticationClient() { return new AuthenticationClient(this); }
		public ClubClient getClubClient() { return new ClubClient(this); }
		public ProfileClient getProfileClient() { return new ProfileClient(this); }
		public PrimaryStoreClient getPrimaryStoreClient() { return new PrimaryStoreClient(this); }
		public EventClient getEventClient() { return new EventClient(this); }

		// A session is made only from a non-empty ticket (the launcher hands none out).
		public sdk_AsyncResult_Empty createSession(PlayerCredentials credentials)
		{
			HasSession = !string.IsNullOrEmpty(credentials.m_Ticket.getUtf8());
			if (HasSession)
				SessionsCreated++;
			sdk_AsyncResult_Empty result = new sdk_AsyncResult_Empty();
			result.Complete(HasSession, "Invalid ticket");
			return result;
		}

		public sdk_AsyncResult_Empty deleteSession()
		{
			HasSession = false;
			sdk_AsyncResult_Empty result = new sdk_AsyncResult_Empty();
			result.Complete(true, null);
			return result;
		}

		public static void Reset()
		{
			Actions.Clear();
			Rewards.Clear();
			Populations.Clear();
			StoreProducts.Clear();
			PushedEvents.Clear();
			PlayTimeClock = 0;
			SessionsCreated = 0;
		}
	}
}
