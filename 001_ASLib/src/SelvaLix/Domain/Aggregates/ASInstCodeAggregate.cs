/*
 * Holds a set of ASInstCode entries, each pairing a numeric Code (the type) with an Instcode
 * string. It can compare that set against a second set taken from a request. getCode is the lookup
 * both comparison methods build on. checkSameInstcodes gives a yes/no answer. matchesWithType runs
 * the same two checks but returns a score from 0 to 4 that also records which check passed and
 * whether local types were skipped. Both comparisons ask LPUtils.isInstcodeTypeLocal whether a
 * type is local, so they can leave local types out when the caller asks for it.
 */
using PelteLin.NET.Dapper.Domain.Aggregates;
using SelvaLix.Domain.Entities;
using System.Collections.Generic;
using System.Collections;
using System;
using log4net;
using System.Reflection;
using SelvaLix.service;

namespace SelvaLix.Domain.Aggregates
{
    public class ASInstCodeAggregate : Aggregate<ASInstCode>
	{
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public ASInstCodeAggregate()
		{
		}
		
		public ASInstCodeAggregate(IEnumerable<ASInstCode> collection)
		{
			AddRange(collection);
		}

        /// <summary>
        /// Linear search that returns the Instcode of the first entry whose Code equals the
        /// argument. If codes repeat, later entries with the same Code are never seen.
        /// </summary>
        public string getCode(int code)
        {
            // An unknown code yields "" rather than null, so callers can call ToLower on the
            // result without a null check.
            string retVal = "";
            foreach (var item in this)
            {
                if (item.Code == code)
                {
                    // A stored null Instcode is also turned into "", so a missing entry and an
                    // entry with a null value look the same to callers.
                    retVal = item.Instcode ?? "";
                    break;
                }
            }
            return retVal;
        }


        /// <summary>
        /// Returns the largest Code in the set. It starts from 0, so an empty set, or one whose
        /// codes are all 0 or negative, returns 0.
        /// </summary>
        public int getMaxInstcodetype()
        {
            int intRet = 0;
            foreach (var item in this)
            {
                if (item.Code > intRet)
                {
                    intRet = item.Code;
                }
            }

            return intRet;
        }
        /// <summary>
        /// Compares this set with the request's set in one of two modes. If alCheckInstCodeTypes
        /// has any entries, each listed type must match. Otherwise the number of matching entries
        /// is counted. The elements of alCheckInstCodeTypes must be boxed ints, because any other
        /// element type makes the (int) casts throw.
        /// </summary>
        public bool checkSameInstcodes(ASInstCodeAggregate instcodesFromRequest, ArrayList alCheckInstCodeTypes, int iMinIdenticalInstcodes, bool ignoreLocalInstCodes)
        {
            bool blnRet = false;

            if (alCheckInstCodeTypes.Count > 0)
            {
                log.Debug(string.Format("  checking {0} InstCodeTypes...", alCheckInstCodeTypes.Count));

                for (int i = 0; i < alCheckInstCodeTypes.Count; i++)
                {
                    // The flag is reset to true on every pass, so a list where every type is local
                    // and skipped still returns true. Example: types [5, 6], both local,
                    // ignoreLocalInstCodes true gives true.
                    blnRet = true;
                    bool blnIsLocal = LPUtils.isInstcodeTypeLocal((int)alCheckInstCodeTypes[i]);
                    if (ignoreLocalInstCodes & blnIsLocal)
                    {
                        log.Debug(string.Format("   Instcode {0} is local and local Instcodes will be ignored.", alCheckInstCodeTypes[i]));
                        continue;
                    }

                    string editorInstCode = this.getCode((int)alCheckInstCodeTypes[i]);
                    // A type passes only if the two values are equal ignoring case and this set's
                    // value is not empty. If both sets lack the type, both sides are "" and the
                    // check fails.
                    if (editorInstCode.ToLower().Equals(instcodesFromRequest.getCode((int)alCheckInstCodeTypes[i]).ToLower()) && !string.IsNullOrEmpty(editorInstCode))
                    {
                    }
                    else
                    {
                        log.Debug(string.Format("Required Instcode type {0} does not match with request!", alCheckInstCodeTypes[i]));
                        blnRet = false;
                        break;
                    }
                }
            }
            else
            {
                log.Debug(string.Format("  checking number of matches..."));
                int intMatches = 0;
                int intCountInst = 0;

                // Counting mode walks this set's own entries, so codes that appear only in the
                // request are never counted.
                for (int i = 0; i < this.Count; i++)
                {
                    bool blnIsLocal = LPUtils.isInstcodeTypeLocal(this[i].Code);
                    if (ignoreLocalInstCodes & blnIsLocal)
                    {
                        log.Debug(string.Format("   Instcode is local and local Instcodes will be ignored."));
                        continue;
                    }


                    // intCountInst counts every entry that is not skipped, including entries with
                    // an empty Instcode. These still count toward the "all must match" total.
                    intCountInst++;


                    // An entry counts as a match only when the values agree ignoring case and this
                    // side is non-empty. Example: "ab" and "AB" matches; "" and "" is only logged.
                    if ((this[i].Instcode ?? "").ToLower().Equals(instcodesFromRequest.getCode(this[i].Code).ToLower()))
                        if (!string.IsNullOrEmpty(this[i].Instcode))
                            intMatches++;
                        else
                            log.Debug(string.Format("Ignoring empty Instcode {0}.", i + 1));
                }


                // A positive iMinIdenticalInstcodes sets a threshold. Example: a minimum of 2 with
                // 3 matches returns true, while 1 match returns false.
                if (iMinIdenticalInstcodes >= 1)
                {
                    if (iMinIdenticalInstcodes <= intMatches)
                        blnRet = true;
                    else
                    {
                        log.Debug(string.Format("Necessary amount of identical instcodes ({0}) not reached. Only {1} are identical.", iMinIdenticalInstcodes, intMatches));
                        blnRet = false;

                    }
                }
                else
                {
                    // With no threshold (zero or negative), every counted entry must match.
                    // Example: 3 counted and 3 matches returns true. If every entry was skipped,
                    // the result is false.
                    if (intCountInst > 0)
                    {
                        if (intCountInst <= intMatches)
                            blnRet = true;
                        else
                        {
                            log.Debug(string.Format("Not all instcodes are identical. Only {0} of {1} are matching.", intMatches, intCountInst));
                            blnRet = false;
                        }
                    }
                    else
                    {
                        log.Debug("No instcodes to compare.");
                        blnRet = false;
                    }

                }


            }
            return blnRet;
        }

        /// <summary>
        /// Runs the same two checks as checkSameInstcodes but returns a score. A type-list match
        /// scores 4, or 3 when local types were ignored. A count match scores 2, or 1 when local
        /// types were ignored. Any failure scores 0. iMinIdenticalInstcodes plays no part when
        /// types are listed.
        /// </summary>
        public int matchesWithType(ASInstCodeAggregate instcodesFromRequest, ArrayList alCheckInstCodeTypes,
            int iMinIdenticalInstcodes, bool ignoreLocalInstCodes)
        {
            int intRet = 0;

            if (alCheckInstCodeTypes.Count > 0)
            {
                log.Debug(string.Format("  checking {0} InstCodeTypes...", alCheckInstCodeTypes.Count));
                bool instcodetypefound = false;

                for (int i = 0; i < alCheckInstCodeTypes.Count; i++)
                {
                    // As in checkSameInstcodes, the flag is reset on each pass, so a list made
                    // only of skipped local types still reports found and scores 3.
                    instcodetypefound = true;
                    bool blnIsLocal = LPUtils.isInstcodeTypeLocal((int)alCheckInstCodeTypes[i]);
                    if (ignoreLocalInstCodes & blnIsLocal)
                    {
                        log.Debug(string.Format("   Instcode {0} is local and local Instcodes will be ignored.", alCheckInstCodeTypes[i]));
                        continue;
                    }

                    string editorInstCode = this.getCode((int)alCheckInstCodeTypes[i]);
                    if (editorInstCode.ToLower().Equals(instcodesFromRequest.getCode((int)alCheckInstCodeTypes[i]).ToLower()) && !string.IsNullOrEmpty(editorInstCode))
                    {
                    }
                    else
                    {
                        log.Debug(string.Format("Required Instcode type {0} does not match with request!", alCheckInstCodeTypes[i]));
                        instcodetypefound = false;
                        break;
                    }
                }
                // The score depends only on the ignoreLocalInstCodes argument, not on whether any
                // type was actually skipped.
                if (instcodetypefound)
                {
                    if (ignoreLocalInstCodes)
                    {
                        intRet = 3;
                    }
                    else
                    {
                        intRet = 4;
                    }
                }

            }
            else
            {
                log.Debug(string.Format("  checking number of matches..."));
                int intMatches = 0;
                int intCountInst = 0;

                for (int i = 0; i < this.Count; i++)
                {
                    bool blnIsLocal = LPUtils.isInstcodeTypeLocal(this[i].Code);
                    if (ignoreLocalInstCodes & blnIsLocal)
                    {
                        log.Debug(string.Format("   Instcode is local and local Instcodes will be ignored."));
                        continue;
                    }


                    intCountInst++;


                    if ((this[i].Instcode ?? "").ToLower().Equals(instcodesFromRequest.getCode(this[i].Code).ToLower()))
                        if (!string.IsNullOrEmpty(this[i].Instcode))
                            intMatches++;
                        else
                            log.Debug(string.Format("Ignoring empty Instcode {0}.", i + 1));
                }


                // Same threshold rule as checkSameInstcodes. Example: a minimum of 2, 2 matches
                // and ignoreLocalInstCodes false scores 2.
                if (iMinIdenticalInstcodes >= 1)
                {
                    if (iMinIdenticalInstcodes <= intMatches)
                    {
                        if (ignoreLocalInstCodes)
                        {
                            intRet = 1;
                        }
                        else
                        {
                            intRet = 2;
                        }
                    }
                    else
                    {
                        log.Debug(string.Format("Necessary amount of identical instcodes ({0}) not reached. Only {1} are identical.", iMinIdenticalInstcodes, intMatches));

                    }
                }
                else
                {
                    // With no threshold, every counted entry must match. Zero counted entries
                    // leaves the score at 0.
                    if (intCountInst > 0)
                    {
                        if (intCountInst <= intMatches)
                        {
                            if (ignoreLocalInstCodes)
                            {
                                intRet = 1;
                            }
                            else
                            {
                                intRet = 2;
                            }
                        }
                        else
                        {
                            log.Debug(string.Format("Not all instcodes are identical. Only {0} of {1} are matching.", intMatches, intCountInst));
                        }
                    }
                    else
                    {
                        log.Debug("No instcodes to compare.");
                    }

                }
            }
            return intRet;
        }
    }
}
