/*
 * Creates the frontend object that matches a name. The exact name string picks one FrontendBase
 * subclass, and the name and the Instrument2270 flag are passed on to its constructor.
 */
using System;

namespace PRIROLOR.BasicEnv.Application
{
    public class FrontendFactory
    {
        public static FrontendBase CreateFrontend(string name, bool Instrument2270)
        {
            FrontendBase theInstance = null;

            // The match is an exact, case-sensitive string comparison, so "frontendcpb" or a name
            // with extra spaces falls to the default branch.
            switch (name)
            {
                case "FrontendCPB":
                    theInstance = new FrontendCPB(name, Instrument2270);
                    break;

                case "FrontendCPBLight":
                    theInstance = new FrontendCPBLight(name, Instrument2270);
                    break;

                case "FrontendLogging":
                    theInstance = new FrontendLogging(name, Instrument2270);
                    break;

                case "FrontendLoggingLight":
                    theInstance = new FrontendLoggingLight(name, Instrument2270);
                    break;

                case "FrontendEnhancedLogging":
                    theInstance = new FrontendEnhancedLogging(name, Instrument2270);
                    break;
                case "FrontendRT":
                    theInstance = new FrontendRT(name, Instrument2270);
                    break;

                case "FrontendFFT":
                    theInstance = new FrontendFFT(name, Instrument2270);
                    break;

                case "FrontendLoggingMatronLight":
                    theInstance = new FrontendLoggingMatronLight(name, Instrument2270);
                    break;

                case "FrontendBA":
                    theInstance = new FrontendBA(name, Instrument2270);
                    break;

                case "FrontendNMT":
                    theInstance = new FrontendNMT(name, Instrument2270);
                    break;

                case "FrontendSI":
                    theInstance = new FrontendSI(name, Instrument2270);
                    break;

                // Any name not listed throws a plain Exception, so callers never get a null
                // instance back and must be ready to catch the failure.
                default:
                    throw new Exception("Unknown frontend");
            }

            return theInstance;
        }
    }
}
