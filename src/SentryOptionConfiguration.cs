/*
 * Filters and tags error events before the Sentry Unity SDK sends them. Configure registers one
 * before-send callback that runs three checks in order, and the first match drops the event. The
 * checks catch VR input-system errors, known noisy messages and listed exception values. An event
 * that passes all three gets session tags and is sent on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Common;
using Sentry;
using Sentry.Unity;
using UnityEngine;

public class SentryOptionConfiguration : SentryOptionsConfiguration
{
    /// <summary>
    /// Matched as substrings of either the raw or the formatted message, so a message only needs to
    /// contain one of these.
    /// </summary>
    private static readonly string[] IgnoreMessages =
    {
        "Releasing render texture that is set as Camera.targetTexture!",
        "./Modules/Audio/Public/sound/SoundChannel.cpp",
        "EndRenderPass: Not inside a Renderpass",
        "NextSubPass: Not inside a Renderpass",
        "RenderPass: Attachment 0 was created with 1 samples but 4 samples were requested.",
        "NullReferenceException while executing 'InputSystem.onBeforeUpdate' callbacks",
        "Attempting to resolve a render surface that isn't antialiased."
    };

    /// <summary>
    /// Matched against each Sentry exception's Value, which catches events whose text does not
    /// appear in the message.
    /// </summary>
    private static readonly string[] IgnoreErrorValues =
    {
        "Attempting to resolve a render surface that isn't antialiased."
    };

    public override void Configure(SentryUnityOptions options)
    {
        // Returning null from this callback discards the event, so SetDefaultTags only runs for
        // events that no filter rejected.
        options.SetBeforeSend((SentryEvent @event) =>
        {
            if (IgnoreVrEvent(@event))
                return null;
            if (IgnoreEventByMessage(@event))
                return null;
            if (IgnoreEventByErrorValue(@event))
                return null;
            return SetDefaultTags(@event);
        });
    }

    private static SentryEvent SetDefaultTags(SentryEvent @event)
    {
        @event.SetTag("DeviceUid", SessionData.DeviceUid);
        // Tag values are strings, so booleans go through ToString; a missing stored value falls
        // back to true here and to "unset" elsewhere.
        @event.SetTag("NetworkStable", SessionData.Get(SessionData.Key.NetworkStable, true).ToString());
        @event.SetTag("Language", PlayerPrefs.GetString("APP_LANG", "unset"));
        @event.SetTag("Last", SessionData.Get(SessionData.Key.LastContentPlayed, "unset"));
        // With no last active controller, the null-conditional yields false, so the tag reads
        // "False".
        @event.SetTag("ContentRunning", (ISelectorController.LastActiveController?.IsRunning() ?? false).ToString());
        @event.SetTag("PlatformType", SessionData.Get(SessionData.Key.PlatformType, "unset"));
        @event.SetTag("IpCountryCode", PlayerPrefs.GetString("IP_COUNTRY_CODE", "unset"));
        return @event;
    }

    private static bool IgnoreEventByMessage(SentryEvent @event)
    {
        // A missing Message or null text yields null, which GetValueOrDefault turns into false, so
        // it counts as no match.
        return IgnoreMessages.Any(
            m => (@event.Message?.Message?.Contains(m)).GetValueOrDefault() ||
                 (@event.Message?.Formatted?.Contains(m)).GetValueOrDefault()
        );
    }

    private static bool IgnoreEventByErrorValue(SentryEvent @event)
    {
        return IgnoreErrorValues.Any(v => @event.SentryExceptions?.Any(se => se.Value?.Contains(v) ?? false) ?? false);
    }

    private static bool IgnoreVrEvent(SentryEvent @event)
    {
        // Applies only when the stored platform type is exactly "vr"; an unset value yields
        // "unset" and never filters.
        if (SessionData.Get(SessionData.Key.PlatformType, "unset") != "vr")
            return false;

        return ErrorOccuredInNamespace(@event, "UnityEngine.InputSystem.InputManager") ||
               ErrorOccuredInNamespace(@event, "UnityEngine.InputSystem.InputActionState");
    }

    private static bool ErrorOccuredInNamespace(SentryEvent @event, string @namespace)
    {
        // Checks the managed exception's stack trace and one level of inner exception first, then
        // Sentry's parsed frames, matching the name against each frame's module or function.
        if (@event.Exception is { } ex)
        {
            if (ex.StackTrace != null && ex.StackTrace.Contains(@namespace))
                return true;

            if (ex.InnerException is { StackTrace: { } } && ex.InnerException.StackTrace.Contains(@namespace))
                return true;
        }

        if (@event.SentryExceptions == null)
            return false;

        return @event.SentryExceptions
            .Where(sentryEx => sentryEx.Stacktrace != null)
            .SelectMany(sentryEx => sentryEx.Stacktrace.Frames)
            .Any(frame =>
                (frame.Module != null && frame.Module.Contains(@namespace)) ||
                (frame.Function != null && frame.Function.Contains(@namespace))
            );
    }
}
