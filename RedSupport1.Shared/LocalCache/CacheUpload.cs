/*
 * Reads every cached event file, parses its lines back into events, and resends them to the Red
 * Support web service in chunks of at most RedSupportClient.TRANSMIT_THREAD_MAX_GROUPING. The
 * whole run holds CacheFileShared.globalSync, so it is serialized with any other code that locks
 * that object. Events from several files pile up in one list, and the list is sent when it reaches
 * a full chunk or the last file is done. The files that fed a sent batch are then deleted, or
 * truncated if deletion fails. Progress and failures are reported as events fired through
 * RedSupportEvent.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using RedSupport1.Shared.RSWS;

namespace RedSupport1.Shared.LocalCache
{
    public static class CacheUpload
    {
        /// <summary>
        /// Runs synchronously under the lock and makes one web call per chunk, so the caller waits
        /// for the whole cache to be processed.
        /// </summary>
        public static void UploadCache()
        {
            lock (CacheFileShared.globalSync)
            { 
                Service svc = new Service();
                // Without a configured client URL the proxy keeps the default address set in its
                // constructor.
                if (RedSupportClient.url != null)
                    svc.Url = RedSupportClient.url;

                CacheFileReader cacheFileReader = new CacheFileReader();

                // With no cache files the loop never runs and nothing is sent.
                String[] names = cacheFileReader.GetAllCacheFiles();

                List<RedSupportEvent> recoveredEvents = new List<RedSupportEvent>();
                List<String> doneFiles = new List<String>();

                // Counts down once per name, whether the file was read, skipped or failed, so
                // reaching the last name flushes whatever events remain.
                int filesLeft = names.Length;

                foreach (String s in names)
                {
                    StreamReader sr = null;
                    try
                    {
                        // Files the current user may not delete are skipped, and an exception from
                        // the rights check counts as no. Such files are neither read nor deleted,
                        // so they stay in the cache.
                        bool canDelete = false;
                        try
                        {
                            canDelete = new UserFileAccessRights(s).canDelete();
                        }
                        catch { }

                        if (canDelete)
                        {
                            sr = new StreamReader(s);

                            while (!sr.EndOfStream)
                            {
                                string txt = sr.ReadLine();
                                if (txt == null)
                                    break;
                                // Lines without a comma carry no event and are ignored.
                                if (!txt.Contains(","))
                                    continue;

                                // Keeps only the text after the first comma, e.g. "abc,payload"
                                // becomes "payload", which is what FromString parses. Any later
                                // commas stay in the payload.
                                txt = txt.Substring(txt.IndexOf(",")+1);

                                try
                                {
                                    // A line that fails to parse is reported and dropped, reading
                                    // goes on with the next line, and the file still counts as
                                    // done.
                                    recoveredEvents.Add(RedSupportEvent.FromString(txt));
                                }
                                catch (Exception ex)
                                {
                                    new RedSupportEvent(ex).Classify(StandardEnums.EventLevel.WarningUnexpected, StandardEnums.EventType.DataProcess)
                                        .AddData(StandardEnums.DataType.EventCode, EventCodes.RedSupport_CacheProcessFailed)
                                        .SetText("Error processing cached event in " + s + ": " + ex.Message).Fire();
                                }
                            }

                            // Only files read to the end are added here, which makes them
                            // candidates for deletion after the next upload.
                            doneFiles.Add(s);
                        }
                    }
                    catch (IOException ex)
                    {
                        // On a read error the file is not marked done and stays for a later run.
                        // Events already read from it remain in the list and are uploaded with the
                        // rest.
                        new RedSupportEvent(ex).Classify(StandardEnums.EventLevel.WarningUnexpected, StandardEnums.EventType.FileAccess)
                        .AddData(StandardEnums.DataType.EventCode, EventCodes.RedSupport_CacheOpenFailed)
                        .Outcome_WillRetry()
                        .SetText("Failed to open/read cache file " + s).Fire();
                    }
                    catch (Exception ex)
                    {
                        new RedSupportEvent(ex).Classify(StandardEnums.EventLevel.Error, StandardEnums.EventType.Load)
                            .AddData(StandardEnums.DataType.EventCode, EventCodes.RedSupport_CacheProcessFailed)
                            .Outcome_WillRetry()
                            .SetText("Failed to process cache file " + s).Fire();
                    }
                    finally
                    {
                        // sr stays null when the file was skipped, so only opened readers are
                        // closed.
                        if (sr != null)
                        {
                            sr.Close();
                        }
                    }

                    filesLeft--;
                    new RedSupportEvent().Classify(StandardEnums.EventLevel.Trace, StandardEnums.EventType.Import)
                        .AddData(StandardEnums.DataType.EventCode, EventCodes.RedSupport_ProcessedCacheFile)
                        .SetText("Processed cache file " + s + ", recoveredEvents.Count=" + recoveredEvents.Count + ", files left=" + filesLeft).Fire();

                    // The upload step runs once a full chunk of events has built up, or after the
                    // last file. Any files read so far are then deleted together, unless a chunk failed.
                    if (recoveredEvents.Count >= RedSupportClient.TRANSMIT_THREAD_MAX_GROUPING || filesLeft == 0)
                    {
                        new RedSupportEvent().Classify(StandardEnums.EventLevel.Trace, StandardEnums.EventType.Import)
                            .AddData(StandardEnums.DataType.EventCode, EventCodes.RedSupport_StartingRecoveredUpload)
                            .SetText("Starting recovered upload").Fire();

                        // Starts at the batch size and drops each failed chunk's size, so the
                        // trace below counts only accepted events. For example, 250 events with a
                        // limit of 100 go as 100, 100 and 50; if the second call fails, the result
                        // is 150.
                        int recovered = recoveredEvents.Count;
                        while (recoveredEvents.Count > 0)
                        {
                            int qty = recoveredEvents.Count;
                            if (qty > RedSupportClient.TRANSMIT_THREAD_MAX_GROUPING) qty = RedSupportClient.TRANSMIT_THREAD_MAX_GROUPING;
                            EventEntry[] eventsToSend = new EventEntry[qty];
                            int i = 0;

                            // Copies the first qty events, in list order, into the array and stops
                            // once it is full.
                            foreach (RedSupportEvent evt in recoveredEvents)
                            {
                                eventsToSend[i++] = evt.ToWebServiceEvent();
                                if (i == qty)
                                    break;
                            }

                            try
                            {
                                // Any exception from this call counts as a failed chunk, and the
                                // returned array is not used.
                                svc.AddMultipleEvents(eventsToSend);
                            }
                            catch
                            {
                                // The files stay for a later run, which sends all their events again.
                                doneFiles.Clear();
                                recovered -= qty;
                            }

                            // The chunk leaves the list whether or not it was sent, and qty is at
                            // least 1, so the loop ends. A failed chunk comes back only when its
                            // files are reread.
                            recoveredEvents.RemoveRange(0, qty);
                            new RedSupportEvent().Classify(StandardEnums.EventLevel.Trace, StandardEnums.EventType.Import)
                                .AddData(StandardEnums.DataType.EventCode, EventCodes.RedSupport_SentRecoveredChunk)
                                .SetText("Sent recovered chunk: " + recoveredEvents.Count + " remaining").Fire();
                        }

                        foreach (String sFile in doneFiles)
                        {
                            try
                            {
                                File.Delete(sFile);
                            }
                            catch (Exception ex)
                            {
                                new RedSupportEvent(ex).Classify(StandardEnums.EventLevel.Error, StandardEnums.EventType.FileAccess)
                                    .AddData(StandardEnums.DataType.EventCode, EventCodes.RedSupport_CacheDeleteFailed)
                                    .SetText("Failed to delete recovered cache file {0}: will truncate instead: {1}", sFile, ex.Message).Fire();

                                try
                                {
                                    // Emptying a file that cannot be deleted means a later run
                                    // reads no events from it and so does not resend them.
                                    FileStream fs = new FileStream(sFile, FileMode.Truncate, FileAccess.Write, FileShare.None); //try truncate to free space
                                    fs.Close();
                                }
                                catch (Exception ex2)
                                {
                                    new RedSupportEvent(ex2).Classify(StandardEnums.EventLevel.Error, StandardEnums.EventType.FileAccess)
                                        .AddData(StandardEnums.DataType.EventCode, EventCodes.RedSupport_CacheDeleteFailed)
                                        .SetText("Failed to truncate recovered cache file {0}: {1}", sFile, ex2.Message).Fire();
                                }
                            }
                        }

                        Trace.WriteLine(string.Format("Successfully recovered {0} cached events", recovered));

                        // Both lists start empty for the next batch, so files already handled are
                        // not deleted or counted again.
                        recoveredEvents.Clear();
                        doneFiles.Clear();
                    }
                }
            }
        }
    }
}
