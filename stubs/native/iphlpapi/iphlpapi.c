/* Stand-in for iphlpapi.dll (Windows CE IP helper), the ARP lookup that instrument discovery
 * uses to learn the Ethernet address of a PC asking for the instrument's IP address. It
 * reads this machine's ARP table (/proc/net/arp); an address of this machine itself answers with
 * the address of its own interface (/sys/class/net/<name>/address). */
#include <arpa/inet.h>
#include <ifaddrs.h>
#include <net/if.h>
#include <netinet/in.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>

#define NO_ERROR 0
#define ERROR_BAD_NET_NAME 67

static int parse_mac(const char *text, uint64_t *mac)
{
    unsigned b[6];
    if (sscanf(text, "%x:%x:%x:%x:%x:%x", &b[0], &b[1], &b[2], &b[3], &b[4], &b[5]) != 6) return 0;
    *mac = 0;
    for (int i = 5; i >= 0; i--) *mac = (*mac << 8) | (b[i] & 0xff);
    return 1;
}

static int local_mac(uint32_t ip, uint64_t *mac)
{
    struct ifaddrs *list, *i;
    int found = 0;
    if (getifaddrs(&list) != 0) return 0;
    for (i = list; i && !found; i = i->ifa_next) {
        if (!i->ifa_addr || i->ifa_addr->sa_family != AF_INET) continue;
        if (((struct sockaddr_in *)i->ifa_addr)->sin_addr.s_addr != ip) continue;
        char path[128], text[64] = "";
        snprintf(path, sizeof path, "/sys/class/net/%s/address", i->ifa_name);
        FILE *f = fopen(path, "r");
        if (f) {
            if (fgets(text, sizeof text, f)) found = parse_mac(text, mac);
            fclose(f);
        }
    }
    freeifaddrs(list);
    return found;
}

/* DestIP is in network byte order. On success the MAC is in the low bytes of *pMacAddr (first
 * byte lowest) and *PhyAddrLen is 6. */
int SendARP(uint32_t DestIP, uint32_t SrcIP, uint64_t *pMacAddr, uint64_t *PhyAddrLen)
{
    (void)SrcIP;
    uint64_t mac;
    char want[INET_ADDRSTRLEN];
    struct in_addr a = { DestIP };
    inet_ntop(AF_INET, &a, want, sizeof want);
    int found = local_mac(DestIP, &mac);
    FILE *f = found ? NULL : fopen("/proc/net/arp", "r");
    if (f) {
        char line[256], ip[64], hw[64];
        unsigned type, flags;
        fgets(line, sizeof line, f); /* header */
        while (!found && fgets(line, sizeof line, f))
            if (sscanf(line, "%63s 0x%x 0x%x %63s", ip, &type, &flags, hw) == 4 &&
                strcmp(ip, want) == 0 && (flags & 0x2))
                found = parse_mac(hw, &mac);
        fclose(f);
    }
    if (!found) return ERROR_BAD_NET_NAME;
    if (pMacAddr) *pMacAddr = mac;
    if (PhyAddrLen) *PhyAddrLen = 6;
    return NO_ERROR;
}
