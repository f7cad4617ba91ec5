using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TELNELIN.Core.AvatarTest;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Customization;
using TELNELIN.Core.Import;
using TELNELIN.Core.Setup;
using TELNELIN.Core.Storage;
using TELNELIN.Core.Toggles;
using TELNELIN.Core.Upload;
using TELNELIN.Core.Wardrobe;
using SetupFacts = TELNELIN.Core.Setup.HubEditorInstallFacts;

namespace TELNELIN.Core.Telemetry
{
    /// <summary>
    /// Names a failure for the journal: the stable code that groups it, and - for the refusals that carry one -
    /// the reason a build never started. One place, every surface.
    /// </summary>
    public static class JournalError
    {
        /// <summary>
        /// Bridge errors carry their own JournalCode instead of this generic mapping.
        /// </summary>
        public static string Code(Exception exception) => exception switch
        {
            BridgeException bridge => bridge.JournalCode,
            AvatarTestException avatarTest => avatarTest.Error.ToString(),
            ToggleException toggle => toggle.Error.ToString(),
            CustomizationException customization => customization.Error.ToString(),
            WardrobeException wardrobe => wardrobe.Error.ToString(),
            AvatarUploadException upload => upload.Error.ToString(),
            _ => exception.GetType().Name,
        };

        /// <summary>
        /// The one diagnostic a bare code can hide: the known reason token of the first carrier in the
        /// failure's inner chain, or null when none carries one.
        /// </summary>
        public static string Reason(Exception exception)
        {
            // Walks outward to inward; the first carrier that yields a token wins, so an outer
            // wrapper's reason hides any inner one.
            for (var step = exception; step is not null; step = step.InnerException)
            {
                // A wardrobe reason outside the scene-miss vocabulary is skipped rather than
                // returned, and the walk goes on to inner exceptions.
                if (step is WardrobeException wardrobeMiss
                    && wardrobeMiss.Reason is { } storedName
                    && SceneMissReason.All.Contains(storedName))
                {
                    return storedName;
                }

                // A setup step returns its token unchecked, so it ends the walk even when that
                // token is null.
                if (step is SetupStepException setupStep)
                {
                    return setupStep.ReasonToken;
                }

                // Only test and upload failures carry a refusal; a cause outside the build-cause
                // list falls through to the next check.
                if (RefusalOf(step) is { Cause: { } cause } && BuildCause.All.Contains(cause))
                {
                    return cause;
                }

                if (step is AvatarTestException { StartReason: { } testStart }
                    && TestStartFailure.Reasons.Contains(testStart))
                {
                    return testStart;
                }

                // The first bridge exception always ends the walk, even when its reason is
                // unknown, so nothing deeper is consulted.
                if (step is BridgeException bridge)
                {
                    var failure = bridge.Reason;
                    // Reply reasons count only for lost connections and bad responses; the same
                    // word on another bridge code is dropped.
                    return failure is not null
                        && (EditorStartReason.All.Contains(failure)
                            || BridgeRefusalReason.All.Contains(failure)
                            || (IsReplyFailure(bridge) && BridgeReplyReason.All.Contains(failure)))
                        ? failure
                        : null;
                }
            }

            // Fallback for the outermost exception only: a base-not-avatar wardrobe failure with
            // no carried reason still reads as noDescriptor.
            return exception is WardrobeException { Error: WardrobeError.BaseNotAvatar } ? "noDescriptor" : null;
        }

        /// <summary>
        /// Each flag is written whether true or false, so a present key always has a value; scene
        /// name and count appear only when known.
        /// </summary>
        private static void AddRootMiss(Dictionary<string, string> data, BridgeRootMiss miss)
        {
            if (miss.ActiveScene is { } scene)
            {
                data["missScene"] = scene;
            }

            if (miss.LoadedScenes is { } count)
            {
                data["missSceneCount"] = count.ToString(CultureInfo.InvariantCulture);
            }

            data["missInactive"] = miss.Inactive ? "true" : "false";
            data["missOtherScene"] = miss.OtherScene ? "true" : "false";
            data["missNested"] = miss.Nested ? "true" : "false";
            data["missNearName"] = miss.NearName ? "true" : "false";
        }

        /// <summary>
        /// Mutates and returns the caller's dictionary; only allow-listed tokens and counts are
        /// written, never free text from the failure.
        /// </summary>
        public static Dictionary<string, string> WithReason(Dictionary<string, string> data, Exception exception)
        {
            var reason = Reason(exception);
            if (reason is not null)
            {
                data["reason"] = reason;
            }

            // Only the first bridge exception in the chain contributes fields, matching the one
            // Reason reads.
            for (var step = exception; step is not null; step = step.InnerException)
            {
                if (step is not BridgeException bridge)
                {
                    continue;
                }

                if (bridge.Dialog is { } name && EditorDialogToken.All.Contains(name))
                {
                    data["dialog"] = name;
                    // A title fingerprint is added only for the unknown-dialog token, since a
                    // known token already names the dialog.
                    if (name == "unknownDialog"
                        && EditorDialogToken.TitleFingerprint(bridge.DialogContent?.Title) is { } hashed)
                    {
                        data["dialogTitle"] = hashed;
                    }
                }

                if (bridge.LowDisk is not null)
                {
                    data["diskShort"] = "true";
                }

                if (bridge.PackageFailure is { } packageFailure &&
                    PackageFailureClass.All.Contains(packageFailure))
                {
                    data["upm"] = packageFailure;
                }

                if (IsReplyFailure(bridge)
                    && bridge.ReplyLength is { } measured && BridgeReplyLength.All.Contains(measured))
                {
                    data["replyLength"] = measured;
                }

                if (bridge.CompileCulprit is { Kind: { } kind } && CompileCulpritKind.All.Contains(kind))
                {
                    data["culprit"] = kind;
                }

                if (bridge.RootMiss is { } rootMiss)
                {
                    AddRootMiss(data, rootMiss);
                }

                break;
            }

            // Scene-root facts come from the first wardrobe exception whose root source is known;
            // later carriers are ignored.
            for (var step = exception; step is not null; step = step.InnerException)
            {
                if (step is WardrobeException { SceneFacts: { RootSource: { } source } facts } &&
                    SceneRootSource.All.Contains(source))
                {
                    data["rootSource"] = source;
                    data["detectionRootCount"] = facts.DetectionRootCount.ToString(CultureInfo.InvariantCulture);
                    if (facts.BridgeRootCount is { } bridgeRoots)
                    {
                        data["bridgeRootCount"] = bridgeRoots.ToString(CultureInfo.InvariantCulture);
                    }

                    data["rootQuoted"] = facts.RootQuoted ? "true" : "false";
                    data["rootRetried"] = facts.Retried ? "true" : "false";
                    // Marks a scene-root choice that actually listed candidates; an empty list
                    // leaves the key absent.
                    if (step is WardrobeException { Error: WardrobeError.SceneRootChoice, SceneRoots.Count: > 0 })
                    {
                        data["rootsListed"] = "true";
                    }

                    break;
                }
            }

            return data;
        }

        /// <summary>
        /// Merges a build refusal's diagnostics into a telemetry context - the same fields whichever surface
        /// the refusal reaches, so the journal reads one way about both.
        /// <param name="data">The exit context the failure travels with; the caller owns it.</param>
        /// <param name="exception">The failure, of any shape; an exception that is not a refusal carries nothing.</param>
        /// <returns>The same dictionary, for chaining.</returns>
        /// </summary>
        public static Dictionary<string, string> WithBuildRefusal(Dictionary<string, string> data, Exception exception)
        {
            // The exception may be of any type; only a failed test build or an upload exception
            // adds fields.
            ArgumentNullException.ThrowIfNull(data);

            if (exception is AvatarTestException { Error: AvatarTestError.BuildFailed } failed)
            {
                BuildEvidenceJournal.Write(data, failed.DismissedDialogs, failed.NdmfReport);
                AddMissingPackages(data, failed.Refusal);
                AddMissingPlace(data, failed.Refusal);
            }
            else if (exception is AvatarUploadException uploadRefusal)
            {
                AddMissingPackages(data, uploadRefusal.Refusal);
                AddMissingPlace(data, uploadRefusal.Refusal);
            }

            return data;
        }

        /// <summary>The failure's complete diagnosis for the test-mode exit context.</summary>
        public static Dictionary<string, string> TestModeFailed(Exception exception) =>
            WithTestStart(WithBuildRefusal(
                    WithBridgeCall(WithReason(new Dictionary<string, string> { ["error"] = Code(exception) }, exception), exception),
                    exception),
                exception);

        /// <summary>
        /// The visible waits, when the failure has them - how far Test Mode got before it stopped
        /// talking. Absent on every other failure.
        /// </summary>
        public static Dictionary<string, string> WithTestStart(Dictionary<string, string> data, Exception exception)
        {
            ArgumentNullException.ThrowIfNull(data);
            if (exception is not AvatarTestException test)
            {
                return data;
            }

            if (test.StartPhase is { } phase && TestStartFailure.Phases.Contains(phase))
            {
                data["startPhase"] = phase;
            }

            if (test.PlayEnteredMs is { } entered)
            {
                data["playEnteredMs"] = entered.ToString(CultureInfo.InvariantCulture);
            }

            if (test.PlayBuildStartedMs is { } started)
            {
                data["playBuildStartedMs"] = started.ToString(CultureInfo.InvariantCulture);
            }

            return data;
        }

        /// <summary>
        /// Null for every other exception type, which the helpers below treat as "no refusal".
        /// </summary>
        private static BuildRefusal RefusalOf(Exception exception) => exception switch
        {
            AvatarTestException avatarTest => avatarTest.Refusal,
            AvatarUploadException avatarUpload => avatarUpload.Refusal,
            _ => null,
        };

        private static void AddMissingPackages(Dictionary<string, string> data, BuildRefusal refusal)
        {
            if (refusal is not { MissingPackages.Count: > 0 })
            {
                return;
            }

            data["missingPackageCount"] = refusal.MissingPackages.Count.ToString(CultureInfo.InvariantCulture);
            // Despite the key name, these are the ids PublicPackageIds returns from the missing
            // list; the raw count is always written first.
            if (PublicPackageIds.Of(refusal.MissingPackages) is { Count: > 0 } known)
            {
                data["unknownPackages"] = string.Join(',', known);
            }
        }

        private static void AddMissingPlace(Dictionary<string, string> data, BuildRefusal refusal)
        {
            // An unknown place token drops the whole place, asset count included.
            if (refusal?.Place is not { } place || !MissingWhere.All.Contains(place.Where))
            {
                return;
            }

            data["missingWhere"] = place.Where;
            data["missingAssetCount"] = place.AssetFiles.ToString(CultureInfo.InvariantCulture);
            if (place.Unread > 0)
            {
                data["libraryUnread"] = place.Unread.ToString(CultureInfo.InvariantCulture);
            }
        }

        private static bool IsReplyFailure(BridgeException bridge) => bridge.Code is
            BridgeErrorCode.ConnectionLost or BridgeErrorCode.BadResponse;

        /// <summary>
        /// A bridge failure's answer facts - which command, and whose patience ran out - from any
        /// failure shape.
        /// <param name="data">The exit context, mutated in place.</param>
        /// <param name="exception">Searched through its inner exceptions for the carrier.</param>
        /// <returns>The same dictionary.</returns>
        /// </summary>
        public static Dictionary<string, string> WithBridgeCall(Dictionary<string, string> data, Exception exception)
        {
            ArgumentNullException.ThrowIfNull(data);

            for (var step = exception; step is not null; step = step.InnerException)
            {
                if (step is not BridgeException bridge)
                {
                    continue;
                }

                if (IsWireWord(bridge.Method))
                {
                    data["method"] = bridge.Method;
                }

                // The timeout side is recorded only for the two known origins, so an unexpected
                // origin string never reaches the journal.
                if (bridge is { Code: BridgeErrorCode.Timeout, Origin: "bridge" or "client" })
                {
                    data["source"] = bridge.Origin;
                }

                break;
            }

            return data;
        }

        /// <summary>
        /// The hub install's verdict as portable facts - the token, the exit code, the measured
        /// timings and the host facts the decision ran on - for any failure whose inner
        /// chain carries one.
        /// <param name="data">The exit context, mutated in place.</param>
        /// <param name="exception">Searched through its inner exceptions for the verdict.</param>
        /// <returns>The same dictionary.</returns>
        /// </summary>
        public static Dictionary<string, string> WithHubInstall(Dictionary<string, string> data, Exception exception)
        {
            ArgumentNullException.ThrowIfNull(data);

            for (var step = exception; step is not null; step = step.InnerException)
            {
                if (step is not HubInstallException hub)
                {
                    continue;
                }

                var invariant = CultureInfo.InvariantCulture;
                // The first hub-install exception in the chain supplies every field; the verdict
                // token is written as carried.
                data["hubVerdict"] = hub.VerdictToken;
                if (hub.ExitCode is { } exitCode)
                {
                    data["hubExit"] = exitCode.ToString(invariant);
                }

                data["runMs"] = hub.RunMs.ToString(invariant);
                if (hub.UacWaitMs is { } uacWaitMs)
                {
                    data["uacWaitMs"] = uacWaitMs.ToString(invariant);
                }

                data["hubExeExists"] = hub.Facts.HubExeExists ? "true" : "false";
                data["hubUninstallKey"] = hub.Facts.UninstallKeyFound ? "true" : "false";
                data["freeDiskMb"] = hub.Facts.SystemDriveFreeMb.ToString(invariant);
                break;
            }

            return data;
        }

        /// <summary>
        /// The failing setup step's own exit code and the facts it carries - the vrc-get failure,
        /// the hub editor install, the disk shortfall - for any failure whose inner chain carries them.
        /// <param name="data">The exit context, mutated in place.</param>
        /// <param name="exception">Searched through its inner exceptions for the carriers.</param>
        /// <returns>The same dictionary.</returns>
        /// </summary>
        public static Dictionary<string, string> WithSetupStep(Dictionary<string, string> data, Exception exception)
        {
            ArgumentNullException.ThrowIfNull(data);

            var step = SetupStepException.Find(exception);
            // The step exit code is written even when the step carries no vrc-get, hub or disk
            // facts.
            if (step is { ExitCode: { } stepExit })
            {
                data["stepExit"] = stepExit.ToString(CultureInfo.InvariantCulture);
            }

            if (step?.VrcGet is { } cli)
            {
                var invariant = CultureInfo.InvariantCulture;
                data["vrcGetCause"] = cli.CauseToken;
                data["vrcGetRuns"] = cli.Attempts.ToString(invariant);
                // Package names that fail the id grammar are dropped rather than scrubbed.
                if (cli.Package is { } package && IsPackageId(package))
                {
                    data["vrcGetPackage"] = package;
                }

                if (cli.OsError is { } errno)
                {
                    data["vrcGetOsError"] = errno.ToString(invariant);
                }

                if (cli.Folder is "oneDrive" or "userFolder" or "other")
                {
                    data["vrcGetFolder"] = cli.Folder;
                }
            }

            if (step?.HubInstall is { } hubInstall)
            {
                var invariant = CultureInfo.InvariantCulture;
                data["hubCause"] = hubInstall.CauseToken;
                data["installRunMs"] = hubInstall.InstallRunMs.ToString(invariant);
                data["installRuns"] = hubInstall.Attempts.ToString(invariant);
                if (hubInstall.ListingOutcome is { } listing)
                {
                    data["listingOutcome"] = SetupFacts.Token(listing);
                }

                if (hubInstall.ListingMs is { } listingMs)
                {
                    data["listingMs"] = listingMs.ToString(invariant);
                }

                data["editorFreeMb"] = hubInstall.EditorFreeMb.ToString(invariant);
                if (hubInstall.InstallPathCustom is { } customPath)
                {
                    data["installPathCustom"] = customPath ? "true" : "false";
                }

                if (hubInstall.VersionFolder is { } folderState)
                {
                    data["versionFolder"] = SetupFacts.Token(folderState);
                }

                // Leftover-move outcomes outside this fixed set are not journaled.
                if (hubInstall.LeftoverMove is "moved" or "gone" or "declined" or "inUse" or "failed")
                {
                    data["leftoverMove"] = hubInstall.LeftoverMove;
                }
            }

            // Overwrites any editorFreeMb from the hub facts above with the shortfall's figure.
            // Bytes become whole megabytes by truncation: 1,572,864 bytes gives 1.
            if (step?.LowDisk is { } shortfall)
            {
                var invariant = CultureInfo.InvariantCulture;
                data["editorFreeMb"] = (shortfall.FreeBytes / (1024 * 1024)).ToString(invariant);
                data["editorNeedMb"] = (shortfall.NeededBytes / (1024 * 1024)).ToString(invariant);
            }

            return data;
        }

        /// <summary>
        /// The facts a raw OS exception hides, as the setup IO cause reads them, merged into the exit context.
        /// </summary>
        public static Dictionary<string, string> WithIoCause(Dictionary<string, string> data, Exception exception)
        {
            ArgumentNullException.ThrowIfNull(data);

            foreach (var (key, value) in SetupIoCause.Facts(exception))
            {
                data[key] = value;
            }

            return data;
        }

        /// <summary>
        /// The whole verdict for any failure a setup step might have chained from: transience, the two
        /// exception types, the reason, the hub install, the setup step, the raw-io shape, and the free space
        /// in the two places setup writes. The one adapter every surface calls, so the adapters cannot drift.
        /// <param name="data">The caller's context, mutated in place.</param>
        /// <param name="failure">The failure to describe.</param>
        /// <param name="toolsDirectory">Where the editor and its add-ons land.</param>
        /// <param name="projectDirectory">The project being set up, when one is open.</param>
        /// <returns>The same dictionary.</returns>
        /// </summary>
        public static Dictionary<string, string> WithSetupFailure(
            Dictionary<string, string> data,
            Exception failure,
            string toolsDirectory,
            string projectDirectory = null)
        {
            ArgumentNullException.ThrowIfNull(data);
            ArgumentNullException.ThrowIfNull(failure);

            var invariant = CultureInfo.InvariantCulture;
            data["transient"] = SetupFailures.IsTransient(failure) ? "true" : "false";
            data["errorType"] = failure.GetType().Name;
            // The innermost exception's type, which equals errorType when nothing is chained.
            data["innerType"] = failure.GetBaseException().GetType().Name;
            // Order matters where keys overlap: WithSetupStep's editorFreeMb wins over nothing
            // earlier, and WithIoCause runs last so its keys overwrite any same-named earlier
            // ones.
            WithReason(data, failure);
            WithHubInstall(data, failure);
            WithSetupStep(data, failure);
            WithIoCause(data, failure);
            data["toolsFreeMb"] = SetupIoCause.FreeMegabytes(toolsDirectory).ToString(invariant);
            // Project free space is measured only when a project path is given; an empty string
            // counts as none.
            if (!string.IsNullOrEmpty(projectDirectory))
            {
                data["projectFreeMb"] = SetupIoCause.FreeMegabytes(projectDirectory).ToString(invariant);
            }

            return data;
        }

        /// <summary>
        /// At most 80 characters of lower-case letters, digits, '-', '.' or '_', with at least one
        /// dot: "com.example.tool" passes, "Tool" does not.
        /// </summary>
        private static bool IsPackageId(string value) =>
            value is { Length: > 0 and <= 80 }
            && value.All(c => char.IsAsciiLetterLower(c) || char.IsAsciiDigit(c) || c is '-' or '.' or '_')
            && value.Contains('.');

        /// <summary>
        /// The build engine's last pipeline stage and its last phase, as the editor reported them, each
        /// written when it passes the wire grammar.
        /// <param name="data">Exit context to write into; the caller owns it.</param>
        /// <param name="exception">The failure, of any shape; non-upload failures are left untouched.</param>
        /// <returns>The same dictionary, for chaining.</returns>
        /// </summary>
        public static Dictionary<string, string> WithBuildStage(
            Dictionary<string, string> data,
            Exception exception)
        {
            ArgumentNullException.ThrowIfNull(data);

            if (exception is AvatarUploadException upload)
            {
                if (IsWireWord(upload.BuildStage))
                {
                    data["stage"] = upload.BuildStage;
                }

                if (IsWireWord(upload.BuildPhase))
                {
                    data["phase"] = upload.BuildPhase;
                }
            }

            return data;
        }

        /// <summary>
        /// The failed transfer's own story - which phase and what the server answered - present only when
        /// the transfer reported one.
        /// <param name="data">Exit context to write into; the caller owns it.</param>
        /// <param name="exception">The failure, of any shape; non-transfer failures are left untouched.</param>
        /// <returns>The same dictionary, for chaining.</returns>
        /// </summary>
        public static Dictionary<string, string> WithUploadCause(
            Dictionary<string, string> data,
            Exception exception)
        {
            ArgumentNullException.ThrowIfNull(data);

            if (exception is AvatarUploadException upload)
            {
                AddUploadCause(data, upload.UploadCause, upload.UploadStatus);
            }

            return data;
        }

        /// <summary>
        /// Records why a bundle transfer stopped: the class and only the allow-listed HTTP status. The
        /// server's response body is never journaled.
        /// <param name="data">Exit context to write into; the caller owns it.</param>
        /// <param name="cause">A <see cref="UploadCause"/> token; anything else is not recorded.</param>
        /// <param name="status">The HTTP status the server answered with, when it answered; dropped unless allow-listed.</param>
        /// </summary>
        public static void AddUploadCause(Dictionary<string, string> data, string cause, int? status)
        {
            ArgumentNullException.ThrowIfNull(data);
            if (cause is not null && UploadCause.All.Contains(cause))
            {
                data["uploadCause"] = cause;
            }

            // The status is written only when UploadCause.Status maps it; a null status or one
            // outside its list draws no field.
            if (UploadCause.Status(status) is { } phase)
            {
                data["uploadStatus"] = phase.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Surfaces the failed transfer's own size and time classes and its could-not-start marker.
        /// </summary>
        public static Dictionary<string, string> WithTransferFacts(
            Dictionary<string, string> data,
            Exception exception)
        {
            ArgumentNullException.ThrowIfNull(data);
            if (exception is AvatarUploadException { Transfer: { } facts })
            {
                AddTransferFacts(data, facts);
            }

            return data;
        }

        /// <summary>
        /// Writes a transfer's bundle size class, its duration and time class, whether it started,
        /// and which bundle it sent, each only when known and allow-listed.
        /// </summary>
        public static void AddTransferFacts(Dictionary<string, string> data, UploadTransferFacts facts)
        {
            ArgumentNullException.ThrowIfNull(data);
            if (facts is null)
            {
                return;
            }

            if (facts.BundleSizeClass is { } sizeClass && UploadTransferFacts.SizeClasses.Contains(sizeClass))
            {
                data["bundleSizeClass"] = sizeClass;
            }

            // Negative durations are discarded so the time class is only derived from a real
            // measurement.
            if (facts.TransferSeconds is { } seconds && seconds >= 0)
            {
                data["transferSeconds"] = seconds.ToString(CultureInfo.InvariantCulture);
                data["transferTimeClass"] = UploadTransferFacts.TimeClass(seconds);
            }

            if (facts.TransferStarted is { } started)
            {
                data["transferStarted"] = started ? "true" : "false";
            }

            if (facts.Bundle is "fresh" or "none")
            {
                data["bundle"] = facts.Bundle;
            }
        }

        /// <summary>
        /// Whether wire-supplied failure vocabulary passes the codes' grammar - lower-case
        /// letter first, alphanumerics after, bounded length.
        /// </summary>
        public static bool IsWireWord(string value) =>
            value is { Length: > 0 and <= 40 }
            && char.IsAsciiLetterLower(value[0])
            && value.All(char.IsAsciiLetterOrDigit);
    }
}
