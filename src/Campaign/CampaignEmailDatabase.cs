/*
 * Returns the fixed story emails for a shift day, as a list of three entries, each built from a
 * subject line, a sender line and a body text. Days 1 and 2 each have their own set. Day 3 and
 * every other value fall through to the final-day set, including zero, negative numbers and days
 * past 3. Callers therefore never receive null or an empty list.
 */
using System.Collections.Generic;

namespace Project
{
    namespace Campaign
    {
        /// <summary>
        /// Storyline and narrative emails delivered to the CRT inbox.
        /// </summary>
        public static class CampaignEmailDatabase
        {
            /// <summary>
            /// Retrieves narrative campaign emails for a specific shift day.
            /// </summary>
            public static List<CampaignEmail> GetEmailsForDay(int dayNumber)
            {
                // Each branch builds a new list of new entries on every call. A caller can add,
                // remove or reorder items without changing what later calls for the same day
                // return.
                switch (dayNumber)
                {
                    // Day 1 sets up the routine: the identity checks made on the terminal before
                    // the airlock cycles, the warning that UV residue alone does not prove an
                    // intruder, and the generator and doorway hazards outside the booth.
                    case 1:
                        // Bodies use \n\n escapes for paragraph breaks, so each body stays a
                        // single string literal. Edits should keep those escapes rather than real
                        // line breaks.
                        return new List<CampaignEmail>
                        {
                            new CampaignEmail(
                                "WELCOME TO SECTOR 4 CHECKPOINT - GENERAL DIRECTIVE",
                                "FROM: Central Command - Security Directorate",
                                "All Checkpoint Personnel:\n\nYou are stationed at Sector 4 Outpost 44. Your shift runs from 22:00 to 06:00.\n\nInspect all incoming personnel thoroughly. Verify employee name, identity number, department and authorized shift date on the CRT terminal before cycling the checkpoint airlock.\n\nBiological containment specimens are housed in Sector B. Stay alert and report any anomalies immediately."
                            ),
                            new CampaignEmail(
                                "UV DETECTOR PROTOCOL & FORENSIC EVIDENCE",
                                "FROM: Research & Containment Operations",
                                "Security Notice:\n\nThe handheld UV scanner detects fluorescent organic residue and concealed weapon traces on personnel.\n\nMANDATORY CLAUSE: UV luminescence is circumstantial. It indicates exposure or biological contact, but does NOT automatically classify a subject as an intruder. Cross-reference badge data and verbal interrogations."
                            ),
                            new CampaignEmail(
                                "AUXILIARY GENERATOR & THRESHOLD AMBUSH RISKS",
                                "FROM: Facility Engineering & Maintenance",
                                "Technical Advisory:\n\nOutpost 44 auxiliary power experiences periodic load surges. When alert beacons flicker, you must physically access the generator console in the machine room.\n\nHAZARD WARNING: Doorways outside the security booth are vulnerable to creature ambushes. Keep your shotgun loaded before stepping out."
                            )
                        };

                    // Day 2 escalates. Mimics can copy looks and credentials but not memories, so
                    // intercom questioning is the check. It also brings the mid-shift feeding
                    // order for the containment cell and the opening of token-based requisitions.
                    case 2:
                        // The requisition email points players to Tab 4 of the terminal and names
                        // three items. This text is the only place here that ties the story to
                        // that tab, so it needs updating if the tab layout or item names change.
                        return new List<CampaignEmail>
                        {
                            new CampaignEmail(
                                "DEFCON-2 ELEVATION: INFILTRATION DETECTED // MEMORY PROTOCOL",
                                "FROM: Central Command - High Priority Intelligence",
                                "URGENT DIRECTIVE TO ALL CHECKPOINT GUARDS:\n\nHostile biological mimics (Skinwalkers) have infiltrated Sector 4. They are capable of flawlessly duplicating employee physical appearance and forging security credentials.\n\nCRITICAL WEAKNESS: THEY CANNOT DUPLICATE MEMORIES.\n\nYou MUST interrogate scientists via the intercom. Ask personal questions (family, weekend plans, assignments). If their answers contradict past visits, THEY ARE IMPOSTORS. Neutralize or reject them immediately!"
                            ),
                            new CampaignEmail(
                                "MANDATORY CONTAINMENT CELL FEEDING DIRECTIVE",
                                "FROM: Bio-Research Containment Division",
                                "Operational Order:\n\nSpecimens in the biological containment cell require nourishment during mid-shift. Deliver biological food packs to the feed hopper when alerted.\n\nFailure to feed specimens increases containment agitation and creature breach risk."
                            ),
                            new CampaignEmail(
                                "REQUISITIONS & TACTICAL UPGRADE AVAILABILITY",
                                "FROM: Logistics Directorate - Outpost 44",
                                "Supply Update:\n\nSecurity personnel may now requisition equipment using earned performance credits (Tokens) via Tab 4 of the CRT terminal. Tactical Boots, Extended Duty Rigs, and UV Collimators are available for immediate deployment."
                            )
                        };

                    // Case 3 shares its body with default, so GetEmailsForDay(3),
                    // GetEmailsForDay(7) and GetEmailsForDay(0) all return the same final-shift
                    // emails. A new day 4 needs its own case above this one, or it keeps receiving
                    // the day-3 text.
                    case 3:
                    default:
                        // The last email names Grade S/A and zero breaches as the bar for
                        // promotion. Players will compare that wording with the letter the ending
                        // screen gets from the campaign grade.
                        return new List<CampaignEmail>
                        {
                            new CampaignEmail(
                                "DEFCON-1 MAXIMUM ALERT: FINAL EVALUATION & PURGE CONTINGENCY",
                                "FROM: Central Command - Joint Directorate",
                                "FINAL SHIFT INSTRUCTION:\n\nSector 4 is entering lockdown. Central Command evaluation officers are monitoring all security telemetries until 06:00.\n\nHostiles are aggressive and desperate to breach inner containment. Check for fluorescent residue under UV light and verify memory consistency. ZERO TOLERANCE FOR SECURITY VIOLATIONS."
                            ),
                            new CampaignEmail(
                                "BIOMASS CONTAMINATION WARNING",
                                "FROM: Research & Decontamination Taskforce",
                                "Hazard Advisory:\n\nRecent biological mimics have been observed carrying active luminescent residue on their uniforms and hands. Scrutinize every arrival with your UV detector. If you spot fluorescent glow, verify credentials with extreme caution."
                            ),
                            new CampaignEmail(
                                "PROMOTION & CITATION DEBRIEFING NOTICE",
                                "FROM: Personnel Board - Sector 4",
                                "Clearance Assessment:\n\nGuards who complete Shift 3 with exemplary records (Grade S/A) and zero containment breaches will be commended and granted permanent promotion to Command Sector.\n\nStand your post, guard. Outpost 44 depends on you."
                            )
                        };
                }
            }
        }
    }
}
