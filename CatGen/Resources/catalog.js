// Catalogue index: shows one artist at a time, chosen by click or hover on its index entry, and
// the first artist by default. A block left empty by web optimisation is loaded from
// include/<id>.txt first. Searches marked by the catalogue ask last.fm from the browser.
var lastFmService = "http://ws.audioscrobbler.com/2.0/";
var lastFmApiKey = "YOUR_LASTFM_API_KEY";

// called when an artist is activated by click, rollover or as default if it's the first one
function activateArtist(id) {
    var block = $(document.getElementById(id));
    if (block.length == 0) {
        return;
    }
    $(".artist").hide();
    $(".indexEntry").removeClass("selected").filter(function () {
        return $(this).attr("data-artist") == id;
    }).addClass("selected");

    if ($.trim(block.html()) == "") {
        block.load("include/" + encodeURIComponent(id) + ".txt", function () {
            showArtist(block);
        });
    } else {
        showArtist(block);
    }
}

function showArtist(block) {
    block.show();
    block.find(".ajaxSearch").each(function () {
        lastFmSearch($(this));
    });
}

function largestImage(images) {
    var url = "";
    $.each(images || [], function (i, image) {
        if (image["#text"]) {
            url = image["#text"];
        }
    });
    return url;
}

function infoHtml(text) {
    return '<span class="info"><span class="lessInfo" style="display:inline">' + text + '</span></span>';
}

// asks last.fm for what the catalogue could not find when it was built, once per marker
function lastFmSearch(marker) {
    marker.removeClass("ajaxSearch");
    var artistBlock = marker.closest(".artist");
    var artist = artistBlock.find(".artistName").first().text();
    var request = { artist: artist, api_key: lastFmApiKey, format: "json" };

    if (marker.hasClass("albumSearch")) {
        var album = marker.closest(".album");
        request.method = "album.getinfo";
        request.album = album.find(".albumName").text();
        $.ajax({ url: lastFmService, data: request, dataType: "jsonp" }).done(function (data) {
            if (!data || !data.album) {
                return;
            }
            var cover = largestImage(data.album.image);
            if (cover != "" && album.find(".albumCover").length == 0) {
                album.prepend('<div class="albumCover"><img alt="" src="' + cover + '"></div>');
            }
            if (data.album.wiki && data.album.wiki.summary && album.find(".albumInfo").length == 0) {
                album.find(".albumHeader").after('<div class="albumInfo">' + infoHtml(data.album.wiki.summary) + '</div>');
            }
        });
    } else {
        request.method = "artist.getinfo";
        $.ajax({ url: lastFmService, data: request, dataType: "jsonp" }).done(function (data) {
            if (!data || !data.artist) {
                return;
            }
            var info = artistBlock.find(".artistInfo");
            var image = largestImage(data.artist.image);
            if (image != "" && info.find(".artistImage").length == 0) {
                info.prepend('<div class="artistImgContainer"><div class="artistImage"><img alt="" src="' + image + '"></div></div>');
            }
            if (data.artist.bio && data.artist.bio.summary && info.find(".info").length == 0) {
                info.append(infoHtml(data.artist.bio.summary));
            }
        });
    }
}

$(document).ready(function () {
    $(".indexEntry").click(function () {
        activateArtist($(this).attr("data-artist"));
        return false;
    }).hoverIntent(function () {
        activateArtist($(this).attr("data-artist"));
    }, function () { });

    // the more/less links switch between the short and the full texts
    $(document).on("click", ".moreLink", function () {
        var info = $(this).closest(".info");
        info.find(".lessInfo").hide();
        info.find(".moreInfo").css("display", "inline");
        return false;
    });
    $(document).on("click", ".lessLink", function () {
        var info = $(this).closest(".info");
        info.find(".moreInfo").hide();
        info.find(".lessInfo").css("display", "inline");
        return false;
    });

    activateArtist($(".artist:first").attr("id"));
});
