/*
 * Defines the in-app help as a static tree of data. Sections contain topics, and each topic has a
 * title, a one-line lead and a list of blocks. Each block may carry a heading, body text, a glyph,
 * a list of steps and a note flag. HelpCatalog.Sections builds the whole tree once in its static
 * initializer and hands it out as read-only lists, and no rendering happens here. Steps are mostly
 * written as bare strings through an implicit conversion, and only steps that need an icon use the
 * full object form with a HelpGlyph.
 */
using System;
using System.Collections.Generic;

namespace NameCardVerifierWpf
{
    /// <summary>
    /// Top-level grouping of topics. Both members are required, so an object initializer that
    /// leaves out Title or Topics does not compile, and the init accessors fix them after
    /// construction.
    /// </summary>
    internal sealed class HelpSection
    {
        public required string Title { init; get; }
        /// <summary>
        /// Typed as IReadOnlyList so the catalog can assign plain arrays while callers get a view
        /// without Add or Remove.
        /// </summary>
        public required IReadOnlyList<HelpTopic> Topics { init; get; }
    }

    /// <summary>
    /// One help page. All three members are required, so every topic has a title, a lead sentence
    /// and a block list, though an empty array would still satisfy the requirement.
    /// </summary>
    internal sealed class HelpTopic
    {
        public required string Title { init; get; }
        public required string Lead { init; get; }
        public required IReadOnlyList<HelpBlock> Blocks { init; get; }
    }

    /// <summary>
    /// One item in a block's step list: a line of text with an optional glyph. Its members are
    /// init-only, so a step cannot change after creation.
    /// </summary>
    internal sealed class HelpStep
    {
        /// <summary>
        /// Lets a HelpStep[] initializer mix plain strings with full objects: each string becomes a
        /// step with that text and Glyph left at default(HelpGlyph). For example, the card-import
        /// sequence in the catalog lists six steps. Only the second is written as an object, to
        /// attach PdfImport, and the other five go through this operator.
        /// </summary>
        public static implicit operator HelpStep(string text) => new() { Text = text };

        public HelpGlyph Glyph { init; get; }
        /// <summary>
        /// Starts as an empty string rather than null, so a step created with only a Glyph still
        /// exposes non-null text.
        /// </summary>
        public string Text { init; get; } = "";
    }

    /// <summary>
    /// A block is a loose bag of optional parts, all defaulted, so the type allows any combination.
    /// In this catalog no block sets both Body and Steps, and every Note block sets only Body. The
    /// two blocks with a Glyph pair it with a Heading and a Body.
    /// </summary>
    internal sealed class HelpBlock
    {
        /// <summary>
        /// An empty Heading stands for no heading, and the Note blocks here all leave it empty.
        /// </summary>
        public string Heading { init; get; } = "";
        public string Body { init; get; } = "";
        public HelpGlyph Glyph { init; get; }
        /// <summary>
        /// Defaults to Array.Empty, a shared zero-length array, so code reading a body-only block
        /// can enumerate Steps without checking for null.
        /// </summary>
        public IReadOnlyList<HelpStep> Steps { init; get; } = Array.Empty<HelpStep>();
        public bool Note { init; get; }
    }

    /// <summary>
    /// Static, stateless holder whose only member is the Sections property, assigned once and
    /// without a setter.
    /// </summary>
    internal static class HelpCatalog
    {
        /// <summary>
        /// Initialized once, before first use of the class, with three sections holding three, five
        /// and one topics in that order. The arrays keep the order written here, so moving an entry
        /// moves it in the lists callers receive.
        /// </summary>
        public static IReadOnlyList<HelpSection> Sections { get; } = new[]
        {
            new HelpSection
            {
                // Usage section. Its results topic spells out the phone and email rules. Equal
                // values on both faces match. Differing values when both faces have one are an
                // error, with both values shown in the log. A value on one face only is treated as
                // normal. A value missing on both faces is marked as not entered rather than as an
                // error.
                Title = "사용 안내",
                Topics = new[]
                {
                    new HelpTopic
                    {
                        // Getting-started topic. Its pairing block says page 1 is the front and
                        // page 2 the back, and after that pages go two at a time. By that text a
                        // five-page PDF gives sets of pages 1–2 and 3–4, plus a lone page 5
                        // reported as an error.
                        Title = "시작하기",
                        Lead = "PDF 명함을 올리고 검수를 시작하는 순서입니다.",
                        Blocks = new[]
                        {
                            new HelpBlock { Note = true, Body = "아웃라인된 파일은 일부 폰트에서 글자 인식이 정확하지 않을 수 있습니다. 불일치가 나오면 로그의 앞면 값과 뒷면 값을 명함과 함께 확인해 주세요." },
                            new HelpBlock
                            {
                                Heading = "이 프로그램이 하는 일",
                                Body = "인쇄용 양면 명함 PDF에서 앞면(한글)과 뒷면(영문)을 한 세트로 맞춰 봅니다. 기본으로 휴대폰, 전화, 팩스, 이메일을 비교합니다. 부서와 직급의 영문은 따로 켠 뒤에, 회사별 목록과 비교합니다."
                            },
                            new HelpBlock
                            {
                                Heading = "페이지가 묶이는 방식",
                                Body = "1쪽은 앞면, 2쪽은 뒷면입니다. 그다음은 3쪽과 4쪽처럼 두 쪽씩 한 세트입니다. 마지막에 뒷면이 없으면 그 세트는 오류로 나옵니다."
                            },
                            new HelpBlock
                            {
                                Heading = "검수 순서",
                                Steps = new HelpStep[]
                                {
                                    "PDF 파일을 끌어다 놓거나 파일 추가로 목록에 올립니다.",
                                    "부서·직급까지 보려면 부서·직급 영문 검수를 켜고 회사를 고릅니다.",
                                    "검수 시작을 누릅니다.",
                                    "위쪽 숫자와 아래 로그에서 세트별 결과를 확인합니다."
                                }
                            },
                            new HelpBlock { Note = true, Body = "샘플 테스트는 시험용 명함 4세트를 만들어 바로 검수합니다. 실제 인쇄 파일을 검사하는 흐름을 미리 볼 때 사용합니다." }
                        }
                    },
                    new HelpTopic
                    {
                        Title = "파일 올리기",
                        Lead = "여러 PDF를 한 번에 올리고, 필요 없는 파일만 뺄 수 있습니다.",
                        Blocks = new[]
                        {
                            new HelpBlock
                            {
                                // Ways to add files: dropping one or many PDFs, clicking the hint
                                // shown while the list is empty, or using the add button or the
                                // File menu. Drops onto a list that already has files are
                                // appended.
                                Heading = "올리는 방법",
                                Steps = new HelpStep[]
                                {
                                    "가운데 영역에 PDF를 끌어다 놓습니다. 여러 파일을 한 번에 놓을 수 있습니다.",
                                    "파일이 없을 때 안내 영역을 클릭해도 파일 선택 창이 열립니다.",
                                    "파일 추가 버튼, 또는 파일 메뉴의 PDF 파일 추가를 사용합니다.",
                                    "목록에 파일이 있는 뒤에도 파일을 더 끌어다 놓으면 이어서 추가됩니다."
                                }
                            },
                            new HelpBlock { Heading = "목록에서 빼기", Body = "각 파일 오른쪽의 − 버튼은 그 파일만 목록에서 뺍니다. 모든 목록 삭제는 올린 파일을 비웁니다. 목록에서 빼도 원본 PDF는 지워지지 않습니다." }
                        }
                    },
                    new HelpTopic
                    {
                        Title = "검수 결과 보기",
                        Lead = "숫자 카드와 상세 로그로 어디가 다른지 확인합니다.",
                        Blocks = new[]
                        {
                            new HelpBlock { Heading = "위쪽 숫자", Body = "총 검수 세트, 정상(일치), 오류(불일치), 최종 인쇄 판정이 같이 바뀝니다. 오류 세트가 있으면 최종 판정은 실패로 표시됩니다." },
                            new HelpBlock
                            {
                                Heading = "로그에서 보는 항목",
                                Body = "파일마다 페이지 수와 세트 수가 먼저 나옵니다. 세트는 앞면 쪽수와 뒷면 쪽수로 표시됩니다. 각 세트에서 MOBILE, TEL, FAX, EMAIL을 비교합니다. 부서·직급 영문 검수를 켜 두었다면 부서와 직급이 이어서 나옵니다."
                            },
                            new HelpBlock
                            {
                                Heading = "전화번호와 이메일의 판정",
                                Steps = new HelpStep[]
                                {
                                    "앞면과 뒷면에 같은 값이 있으면 일치입니다.",
                                    "양쪽 모두 적혀 있는데 값이 다르면 오류입니다. 로그에 앞면 값과 뒷면 값이 함께 나옵니다.",
                                    "앞면에만 있거나 뒷면에만 있는 항목은 정상으로 둡니다. 한쪽에만 적는 명함을 오류로 보지 않습니다.",
                                    "양쪽 모두 없으면 미기재로 두고 오류로 보지 않습니다."
                                }
                            },
                            new HelpBlock { Heading = "글자 PDF와 아웃라인 PDF", Body = "페이지에 글자가 살아 있으면 그 글자를 읽고, 파일 목록에 글자 인식으로 표시됩니다. 글자가 없으면 아웃라인으로 보고 그림에서 글자를 읽습니다. 이때는 아웃라인으로 표시됩니다." },
                            new HelpBlock { Heading = "로그 다루기", Body = "로그 복사는 전체 로그를 클립보드에 넣습니다. 로그 지우기는 로그와 위쪽 숫자를 비웁니다. 크게 보기 또는 F2는 같은 로그를 넓은 창에서 봅니다. 확대 창의 작게 보기 또는 F2로 닫습니다." }
                        }
                    }
                }
            },

            new HelpSection
            {
                Title = "부서·직급",
                Topics = new[]
                {
                    new HelpTopic
                    {
                        // English check topic. Its steps describe the matching. The front text is
                        // searched for the list's Korean department by containment, with longer
                        // names tried first. Titles are then looked up within that department, or
                        // among rows with a blank department. Back-side English is compared
                        // ignoring case and runs of spaces. A blank English cell in the list
                        // leaves nothing to compare, so the note says that item is reported as an
                        // error.
                        Title = "영문 검수",
                        Lead = "체크를 켜고 회사를 고르면, 그 회사 목록의 영문과 명함 뒷면을 비교합니다.",
                        Blocks = new[]
                        {
                            new HelpBlock { Heading = "켜는 위치", Body = "파일 목록 아래의 부서·직급 영문 검수를 켭니다. 체크가 켜져야 회사 목록을 고를 수 있습니다. 회사를 고른 뒤 검수 시작을 누릅니다. 체크가 꺼져 있으면 전화, 팩스, 이메일만 검수합니다." },
                            new HelpBlock { Heading = "목록의 한 줄", Body = "한 줄은 한글 부서, 한글 직급, 영문 부서, 영문 직급의 짝입니다. 같은 직급이라도 부서마다 영문이 다르면 줄을 나눕니다. 예를 들어 운영지원처의 차장과 전략기획처의 차장은 서로 다른 줄입니다. 회장, 사장, 부원장처럼 부서가 없는 임원은 한글 부서와 영문 부서를 비워 두고 직급만 적습니다." },
                            new HelpBlock
                            {
                                Heading = "비교하는 순서",
                                Steps = new HelpStep[]
                                {
                                    "앞면 글자에서 목록의 한글 부서를 찾습니다. 이름에 포함되고, 더 긴 이름을 먼저 봅니다.",
                                    "그 부서에 적힌 한글 직급을 앞면에서 찾습니다. 부서를 찾지 못하면, 부서 칸이 비어 있는 줄의 직급을 찾습니다.",
                                    "뒷면 영문에서 목록에 적힌 영문 부서와 영문 직급 문구를 찾습니다. 영문은 대소문자와 연속된 공백을 맞춰 비교합니다.",
                                    "앞면에서 찾은 줄의 영문과 뒷면의 영문이 같으면 일치입니다. 로그에는 한글과 기대 영문이 함께 나옵니다.",
                                    "기대 영문이 있는데 뒷면과 다르거나 뒷면에 없으면 오류입니다. 로그에 기대 영문이 표시됩니다.",
                                    "앞면 한글이 목록에 없으면 오류이며, 목록에 있는 부서 또는 직급과 맞지 않는다고 나옵니다.",
                                    "앞면과 뒷면 모두 그 항목이 없으면 미기재로 두고, 그 항목만으로는 오류로 보지 않습니다."
                                }
                            },
                            new HelpBlock { Note = true, Body = "목록에 영문을 비워 두면 비교할 기대 영문이 없어 그 항목은 오류로 나옵니다. 검수에 쓸 영문은 목록 편집에서 채운 뒤 저장합니다. 처음 실행에는 zenbevio 예시 목록이 들어 있습니다. 다른 회사는 목록 편집에서 추가합니다." },
                            new HelpBlock { Heading = "목록 편집으로 들어가기", Body = "회사 옆의 목록 편집을 누릅니다. 지금 고른 회사의 부서·직급 화면이 열립니다. 이 화면에서 회사를 바꾸고, 줄을 고치고, 명함이나 엑셀에서 가져올 수 있습니다. 저장을 눌러야 다음 검수에 반영됩니다." }
                        }
                    },
                    new HelpTopic
                    {
                        Title = "목록 편집 화면",
                        Lead = "목록 편집에서 회사와 부서·직급 표를 다룹니다.",
                        Blocks = new[]
                        {
                            new HelpBlock
                            {
                                // Editor header steps: choosing a company retitles the window, and
                                // adding a name that already exists moves to that company instead
                                // of duplicating it. Deleting a company only takes effect once the
                                // user saves.
                                Heading = "화면 위쪽",
                                Steps = new HelpStep[]
                                {
                                    "회사 목록에서 볼 회사를 바꿉니다. 창 제목과 화면 제목이 그 회사 이름으로 바뀝니다.",
                                    "이름 칸에 회사 이름을 적고 회사 추가를 누르면 회사가 생깁니다. 같은 이름이 있으면 그 회사로 이동합니다.",
                                    "회사 삭제는 선택한 회사와 그 회사의 부서·직급을 표에서 뺍니다. 저장을 눌러야 실제로 지워집니다."
                                }
                            },
                            new HelpBlock
                            {
                                Heading = "가져오기와 내보내기 버튼",
                                Steps = new HelpStep[]
                                {
                                    new HelpStep { Glyph = HelpGlyph.PdfImport, Text = "명함 파일에서 지금 선택한 회사로 가져옵니다." },
                                    new HelpStep { Glyph = HelpGlyph.ExcelImport, Text = "엑셀에서 가져옵니다. 파일 안의 회사 이름에 맞춰 여러 회사에 나뉩니다." },
                                    new HelpStep { Glyph = HelpGlyph.ExcelExport, Text = "지금 표의 모든 회사를 엑셀로 내보냅니다." }
                                }
                            },
                            new HelpBlock { Heading = "표와 아래 버튼", Body = "표의 열은 한글 부서, 한글 직급, 영문 부서, 영문 직급입니다. 행을 하나 또는 여러 개 선택한 뒤 끌면 막대가 가리키는 위치로 옮깁니다. Ctrl 이나 Shift 로 여러 행을 고릅니다. 각 행 오른쪽 − 는 그 행만 지웁니다. 아래쪽 + 행 추가는 빈 줄을 넣습니다. 닫기는 이번 변경을 두지 않고 창을 닫습니다. 저장은 모든 회사의 표를 프로그램에 남깁니다." },
                            new HelpBlock { Note = true, Body = "가져오기와 직접 수정은 화면에 먼저 반영됩니다. 저장 전에 닫기를 누르면 이번 작업은 다음 검수에 쓰이지 않습니다." }
                        }
                    },
                    new HelpTopic
                    {
                        Title = "행을 직접 고치기",
                        Lead = "표의 칸을 눌러 부서와 직급의 한글·영문을 고칩니다.",
                        Blocks = new[]
                        {
                            new HelpBlock { Heading = "줄 추가와 삭제", Body = "+ 행 추가를 누르면 선택한 회사에 빈 줄이 생기고, 그 줄로 이동합니다. 표 마지막의 빈 줄에 바로 적어도 됩니다. 이미 선택된 행을 끌면 순서를 바꿀 수 있고, 끄는 동안 막대가 놓일 자리를 보여 줍니다. 여러 행은 그 순서대로 한덩어리로 이동합니다. 행 오른쪽 끝의 − 를 누르면 그 줄만 표에서 빠집니다. 새 줄을 입력하는 자리에는 − 가 보이지 않습니다." },
                            new HelpBlock
                            {
                                Heading = "칸에 적는 내용",
                                Steps = new HelpStep[]
                                {
                                    "한글 부서와 한글 직급은 명함 앞면에서 찾을 이름입니다. 앞면 글자에 그대로 들어 있는 이름을 적습니다.",
                                    "영문 부서와 영문 직급은 뒷면과 비교할 기대 표기입니다. 회사 규정에 맞는 영문을 적습니다.",
                                    "같은 직급의 영문이 부서마다 다르면 부서별로 줄을 나눕니다.",
                                    "부서가 없는 임원은 한글 부서와 영문 부서를 비우고, 한글 직급과 영문 직급만 적습니다.",
                                    "한글 부서와 한글 직급이 같은 줄이 이미 있으면, 가져올 때 그 줄을 기준으로 영문만 고칩니다."
                                }
                            },
                            new HelpBlock { Note = true, Body = "더 긴 부서 이름이 짧은 이름을 포함하면, 검수는 더 긴 이름을 먼저 찾습니다. 목록에는 명함에 찍힌 전체 이름을 적습니다." }
                        }
                    },
                    new HelpTopic
                    {
                        Title = "명함에서 가져오기",
                        Lead = "글자가 있는 명함 PDF에서 부서·직급 짝을 읽어 지금 회사에 넣습니다.",
                        Blocks = new[]
                        {
                            new HelpBlock
                            {
                                // Card-import topic. Its merge rules key rows on the pair of
                                // Korean department and Korean title. No match adds a row. A match
                                // with non-blank, different English replaces only the English.
                                // Blank imported English keeps what the table has, and rows
                                // missing from the file stay.
                                Heading = "순서",
                                Steps = new HelpStep[]
                                {
                                    "회사 목록에서 넣을 회사를 고릅니다.",
                                    new HelpStep { Glyph = HelpGlyph.PdfImport, Text = "버튼을 누릅니다." },
                                    "PDF 또는 AI 파일을 고릅니다.",
                                    "끝난 뒤 추가된 줄 수와 영문이 바뀐 줄 수가 안내됩니다.",
                                    "표에서 영문을 확인하고, 필요하면 칸을 눌러 고칩니다.",
                                    "저장을 누릅니다."
                                }
                            },
                            new HelpBlock
                            {
                                Heading = "이미 있는 줄과 합치는 방식",
                                Steps = new HelpStep[]
                                {
                                    "한글 부서와 한글 직급이 같은 줄이 없으면 새 줄로 추가합니다.",
                                    "같은 줄이 있고, 가져온 영문이 비어 있지 않으면서 지금 영문과 다르면 그 영문만 바꿉니다.",
                                    "가져온 영문이 비어 있으면 표에 있는 영문을 그대로 둡니다.",
                                    "한글과 영문이 이미 같으면 줄을 바꾸지 않습니다.",
                                    "가져온 파일에 없는 기존 줄은 지우지 않습니다."
                                }
                            },
                            new HelpBlock { Note = true, Body = "글자를 읽지 못하면 부서·직급을 찾지 못했다고 안내합니다. 글자가 그림으로만 있는 파일은 표에 직접 적거나 엑셀로 넣습니다." }
                        }
                    },
                    new HelpTopic
                    {
                        Title = "엑셀로 넣고 빼기",
                        Lead = "여러 회사의 부서·직급을 엑셀 한 파일로 맞출 수 있습니다.",
                        Blocks = new[]
                        {
                            new HelpBlock { Heading = "엑셀 열", Body = "첫 시트 이름은 부서직급입니다. 첫 줄은 회사, 한글 부서, 한글 직급, 영문 부서, 영문 직급입니다. 이 첫 줄은 그대로 둡니다. 두 번째 줄부터 한 줄이 부서와 직급의 짝입니다. 작성안내 시트에도 같은 작성 방법이 적혀 있습니다." },
                            new HelpBlock { Heading = "엑셀에서 가져오기", Glyph = HelpGlyph.ExcelImport, Body = "버튼을 누르고 xlsx 파일을 고릅니다. 회사 열의 이름으로 회사를 찾고, 없으면 회사를 새로 만듭니다. 회사 칸이 비어 있으면 목록 편집에서 지금 선택한 회사에 넣습니다. 한글 부서와 한글 직급이 둘 다 비어 있는 줄은 넣지 않습니다." },
                            new HelpBlock { Heading = "이미 있는 줄", Body = "명함에서 가져오기와 같습니다. 영문이 적혀 있고 기존과 다르면 영문만 고칩니다. 영문이 비어 있으면 기존 영문을 유지합니다. 파일에 없는 기존 줄은 남습니다. 같은 내용이면 그대로 둡니다." },
                            new HelpBlock { Heading = "엑셀로 내보내기", Glyph = HelpGlyph.ExcelExport, Body = "버튼을 누르면 지금 표에 있는 모든 회사의 줄을 xlsx로 저장합니다. 빈 줄은 빠집니다. 저장한 파일을 엑셀에서 고친 뒤, 다시 엑셀에서 가져오기로 넣을 수 있습니다." },
                            new HelpBlock { Note = true, Body = "가져오거나 내보낸 뒤에도 목록 편집의 저장을 눌러야 검수에 쓰는 목록이 바뀝니다." }
                        }
                    }
                }
            },

            new HelpSection
            {
                Title = "기타",
                Topics = new[]
                {
                    new HelpTopic
                    {
                        // The last section's single topic. The theme icon cycles white, ivory and
                        // dark, also recolours the title bar, and keeps the choice across runs.
                        // The update item compares the local version with the server's.
                        Title = "화면 색과 업데이트",
                        Lead = "화면 색을 바꾸고, 새 버전이 있는지 확인합니다.",
                        Blocks = new[]
                        {
                            new HelpBlock { Heading = "테마", Body = "메뉴 오른쪽의 테마 아이콘을 누를 때마다 화이트, 아이보리, 다크 순서로 바뀝니다. 창 제목 표시줄의 색도 함께 바뀝니다. 고른 테마는 다음 실행에도 유지됩니다." },
                            new HelpBlock { Heading = "업데이트와 프로그램 정보", Body = "도움말 메뉴의 최신 업데이트 확인은 서버의 버전과 지금 버전을 비교합니다. 새 버전이 있으면 안내 창에서 업데이트를 진행할 수 있습니다. 프로그램 정보는 제품 이름, 버전, 제작사를 보여 줍니다." }
                        }
                    }
                }
            }
        };
    }
}
