/*
 * Keeps the card layout order in step between a profile property, which stores it, and an IPC
 * property, which publishes it. Register routes IPC writes into the profile and profile changes
 * out to IPC. OnProfileStarted repairs the stored order before publishing it: it fills an empty
 * order and, when foot step support is on, restores the defaults if FOOT_STEP is missing.
 * CardLayoutOrderValidate falls back to the default list, and writes it to the profile, when the
 * length differs or any card type is not among the defaults.
 */
using QECommon;
using QECommon.Feature;
using QEDebug;
using System;
using System.Linq;

namespace QEService.Feature
{
    public abstract class CardLayoutFeature
    {
        public class Service : IFeature
        {
            private MessageOwner m_MessageOwner;
            private readonly ServiceIPC m_IPC;
            private readonly IProfile m_Profile;
            private readonly CARD_INFO[] m_DefaultCardInfoList;
            /// <summary>
            /// When true, FOOT_STEP is required in the stored order; when false, orders without it
            /// are accepted.
            /// </summary>
            private readonly bool m_bSupportFootStep;
            private readonly CardLayoutOrderListProp.Service m_CardLayoutOrderListProp;
            private readonly ProfileProperty<CARD_INFO[]> m_CardLayoutOrderProf;

            public Service(ServiceIPC ipc, IProfile profile, MessageOwner messageOwner, in CARD_INFO[] cardInfoList, CardLayoutOrderType type = CardLayoutOrderType.V1, bool bSupportFootStep = true)
            {
                m_MessageOwner = messageOwner;
                m_IPC = ipc;
                m_Profile = profile;
                m_DefaultCardInfoList = cardInfoList;
                m_bSupportFootStep = bSupportFootStep;
                m_CardLayoutOrderListProp = new CardLayoutOrderListProp.Service();
                m_CardLayoutOrderProf = CreateCardLayoutOrder(type);
            }

            /// <summary>
            /// Picks the profile property format from the layout type; an unknown type fails the
            /// Verify and falls back to the V1 property.
            /// </summary>
            private static ProfileProperty<CARD_INFO[]> CreateCardLayoutOrder(CardLayoutOrderType type)
            {
                switch (type)
                {
                    case CardLayoutOrderType.V1:
                        return new CardLayoutOrderProf();
                    case CardLayoutOrderType.V2:
                        return new CardLayoutOrderV2Prof();
                    default:
                        QE.Verify(false);
                        return new CardLayoutOrderProf();
                }
            }

            public bool Register()
            {
                // A default list is required, because each repair path below writes it back to the
                // profile.
                QE.Verify(m_DefaultCardInfoList.Length != 0);
                QE.Verify(m_CardLayoutOrderProf is not null);

                // Card orders sent over IPC are handled by OnCardLayoutOrderChanged, which stores
                // them in the profile.
                m_CardLayoutOrderListProp.Register(m_IPC, null, OnCardLayoutOrderChanged);

                // The profile property starts from the default list, and its changes are sent back
                // out over IPC by OnProfileCardLayoutOrderChanged.
                m_CardLayoutOrderProf.Register(m_Profile, in m_DefaultCardInfoList, OnProfileCardLayoutOrderChanged, false, m_MessageOwner, true);

                return true;
            }

            public void Unregister()
            {
                // Unregisters in the reverse order of Register.
                m_CardLayoutOrderProf.Unregister();

                m_CardLayoutOrderListProp.Unregister(m_IPC);
            }

            public void OnProfileStarted()
            {
                QE.Verify(m_CardLayoutOrderProf is not null);

                // An empty stored order is replaced by the defaults before any other check runs.
                if (0 == m_CardLayoutOrderProf.Get().Length)
                {
                    Log.Warning("The card sequence obtained is empty!");
                    QE.Verify(m_DefaultCardInfoList.Length != 0);
                    m_CardLayoutOrderProf.Set(m_DefaultCardInfoList);
                }

                // Foot step card is not support (ex: RC special card sort)
                if (m_bSupportFootStep)
                {
                    // Foot step card is mandatory
                    if (false == m_CardLayoutOrderProf.Get().Any(item => item.Type.eValue == CardType.FOOT_STEP))
                    {
                        Log.Warning("Detected that there is no FOOT_STEP, profile is forced to be written back to default value!");
                        // The whole order is reset to the defaults, not just patched, so any user
                        // ordering is lost.
                        m_CardLayoutOrderProf.Set(m_DefaultCardInfoList);
                    }
                }

                // Only the validated order is published; e.g. a stored list of 5 cards against 6
                // defaults publishes the 6 defaults.
                m_CardLayoutOrderListProp.Notify(CardLayoutOrderValidate(m_CardLayoutOrderProf.Get()));
            }

            public CARD_INFO[] CardLayoutOrderValidate(in CARD_INFO[] info)
            {
                QE.Verify(m_CardLayoutOrderProf is not null);
                QE.Verify(m_DefaultCardInfoList.Length != 0);
                QE.Verify(info.Length != 0);

                // Fix Card Lack
                if (m_DefaultCardInfoList.Length != info.Length)
                {
                    // A length mismatch, such as 6 defaults against 5 stored cards, makes the
                    // defaults both the stored value and the return value.
                    m_CardLayoutOrderProf.Set(m_DefaultCardInfoList);
                    return m_DefaultCardInfoList;
                }

                // Fix Card Illegal
                for (var i = 0; i < info.Length; ++i)
                {
                    // Only membership is checked, so an order of the right length that repeats a
                    // known type is returned unchanged.
                    var found = false;

                    for (var j = 0; j < m_DefaultCardInfoList.Length; ++j)
                    {
                        if (m_DefaultCardInfoList[j].Type.eValue == info[i].Type.eValue)
                        {
                            found = true;
                            break;
                        }
                    }

                    if (false == found)
                    {
                        // One card type not found among the defaults is enough to replace the
                        // whole order.
                        m_CardLayoutOrderProf.Set(m_DefaultCardInfoList);
                        return m_DefaultCardInfoList;
                    }
                }

                // Passing both checks returns the caller's array itself.
                return info;
            }

            private void OnCardLayoutOrderChanged(in CARD_INFO[] data)
            {
                QE.Verify(data.Length != 0);
                QE.Verify(m_CardLayoutOrderProf is not null);

                // Stores the IPC value in the profile without validating it; validation runs only
                // in OnProfileStarted.
                m_CardLayoutOrderProf.Set(data);
                Log.Info($"[CardLayoutOrder-Update] Card layout order changed, data length={data.Length}");
            }

            private void OnProfileCardLayoutOrderChanged(in CARD_INFO[] data)
            {
                QE.Verify(data.Length != 0);

                // Profile changes are published over IPC as they are, with no validation.
                m_CardLayoutOrderListProp.Notify(data);
                Log.Info($"[CardLayoutOrder-Update] Profile card layout order changed, data length={data.Length}");
            }
        }
    }
}
